namespace Renlenia.StorageProvider
{
    /// <summary>
    /// The members have implicit values from 0 upwards, so reordering them changes any stored or
    /// compared numeric value.
    /// </summary>
    public enum FileOfflineAvailabilityStatus
    {
        NotAvailableOffline,
        PartiallyAvailableOffline,
        Complete,
        CompletePinned,
        Excluded,
        Empty,

        /// <summary>The names the shell add-ons use: all content online only, or part of it.</summary>
        VIRTUAL = NotAvailableOffline,
        MIXED = PartiallyAvailableOffline,
    }
}
