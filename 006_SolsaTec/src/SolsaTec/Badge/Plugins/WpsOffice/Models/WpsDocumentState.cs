using System.Collections.Generic;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.DocumentInterop;

namespace SolsaTec.Badge.Plugins.WpsOffice.Models
{
    /// <summary>
    /// What changed in the WPS applications since the last look: documents opened (with their
    /// interop), documents closed (paths) and the document now active.
    /// </summary>
    public class WpsDocumentState
    {
        public WpsDocumentState(AppType appType)
        {
            AppType = appType;
        }

        public AppType AppType { get; }

        public List<IDocumentInterop> AddedDocuments { get; } = new List<IDocumentInterop>();

        public List<string> RemovedDocuments { get; } = new List<string>();

        public string CurrentActiveDocument { get; set; } = string.Empty;

        /// <summary>Adds another application's changes; its active document wins when it has one.</summary>
        public void Merge(WpsDocumentState other)
        {
            if (other == null) return;
            AddedDocuments.AddRange(other.AddedDocuments);
            RemovedDocuments.AddRange(other.RemovedDocuments);
            if (!string.IsNullOrEmpty(other.CurrentActiveDocument)) CurrentActiveDocument = other.CurrentActiveDocument;
        }
    }
}
