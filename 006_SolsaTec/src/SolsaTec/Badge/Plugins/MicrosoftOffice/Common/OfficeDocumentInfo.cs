/*
 * Immutable snapshot of an open Office document: its application kind, its file path and whether
 * it is shown in a special view mode.
 */
using SyvoNor.Utils;
using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Common
{
    public sealed class OfficeDocumentInfo
    {
        private readonly AppType _appType;

        private readonly string _filePath;

        private readonly bool _specialViewMode;

        public OfficeDocumentInfo(
            AppType appType,
            string filePath,
            bool specialViewMode)
        {
            // filePath is checked with CheckNotNull before anything is stored.
            Preconditions.CheckNotNull(filePath);
            _appType = appType;
            _filePath = filePath;
            _specialViewMode = specialViewMode;
        }

        public AppType AppType => _appType;

        public string FilePath => _filePath;

        public bool SpecialViewMode => _specialViewMode;
    }
}
