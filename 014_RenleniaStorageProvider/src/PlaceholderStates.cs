/*
 * Bit flags, one bit each, that combine freely. None is zero, Default sets the lower three bits
 * (value 7), and All adds CloudFilePlaceholder (value 15).
 */
namespace Renlenia.StorageProvider
{
    using System;

    [Flags]
    public enum PlaceholderStates
    {
        None = 0,
        MarkedForOfflineAvailability = 1 << 0,
        FullPrimaryStreamAvailable = 1 << 1,
        CreateFileAccessible = 1 << 2,
        CloudFilePlaceholder = 1 << 3,
        Default = MarkedForOfflineAvailability | FullPrimaryStreamAvailable | CreateFileAccessible,
        All = MarkedForOfflineAvailability | FullPrimaryStreamAvailable
            | CreateFileAccessible | CloudFilePlaceholder,
    };
}
