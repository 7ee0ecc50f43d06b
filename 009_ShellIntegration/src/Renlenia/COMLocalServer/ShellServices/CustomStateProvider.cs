using System.Collections.Generic;
using System.Runtime.InteropServices;
using Windows.Storage.Provider;

namespace Renlenia.COMLocalServer.ShellServices
{
    /// <summary>
    /// Custom states of the items in a sync root (the "share link" and "device" definitions the
    /// sync root registers). The client sends no custom state over its pipes, so items get none.
    /// </summary>
    [ComVisible(true)]
    [Guid("9E4B7C15-2D6A-4F0B-8C3E-1A7F5D2B6E48")]
    public class CustomStateProvider : ReferenceCountedObjectBase, IStorageProviderItemPropertySource
    {
        public IEnumerable<StorageProviderItemProperty> GetItemProperties(string itemPath)
        {
            return new List<StorageProviderItemProperty>();
        }
    }
}
