using System.Collections.Generic;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.Models;

namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// The badge states one plugin keeps, one per open document path.
    /// </summary>
    public interface IBadgeStatePool
    {
        IEnumerable<string> FilePaths { get; }

        bool IsEmpty { get; }

        IEnumerable<BadgeState> States { get; }

        bool TryGet(string filePath, out BadgeState state);

        bool TryGet(long sandboxId, string nsPath, out BadgeState state);

        bool Remove(string filePath);

        bool TryCreate(string filePath, IDocumentInterop interop, out BadgeState state);
    }
}
