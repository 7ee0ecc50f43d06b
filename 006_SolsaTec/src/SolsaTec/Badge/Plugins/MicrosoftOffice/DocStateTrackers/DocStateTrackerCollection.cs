using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers
{
    /// <summary>
    /// The document trackers of the open Office document windows, looked up by window or path.
    /// </summary>
    public sealed class DocStateTrackerCollection
    {
        private readonly List<DocStateTrackerBase> _trackers = new List<DocStateTrackerBase>();

        public IReadOnlyList<DocStateTrackerBase> All
        {
            get { lock (_trackers) return _trackers.ToList(); }
        }

        public void Add(DocStateTrackerBase tracker)
        {
            lock (_trackers) _trackers.Add(tracker);
        }

        public bool Remove(DocStateTrackerBase tracker)
        {
            lock (_trackers) return _trackers.Remove(tracker);
        }

        public DocStateTrackerBase GetByDocumentWindowHandle(IntPtr handle)
        {
            lock (_trackers) return _trackers.FirstOrDefault(t => t.DocumentWindow.Handle == handle);
        }

        public IEnumerable<DocStateTrackerBase> GetByFilePath(string filePath)
        {
            lock (_trackers)
            {
                return _trackers.Where(t => string.Equals(t.FilePath, filePath, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }
    }
}
