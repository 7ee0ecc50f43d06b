using log4net;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Pairs a local file path with its web-edit details; both fields are public and can be
    /// replaced after construction.
    /// </summary>
    public class WebEditFileInfo
    {
        /// <summary>
        /// The local path of file need be opened.
        /// </summary>
        public string localPath;

        /// <summary>
        /// The web edit info of the file.
        /// </summary>
        public SolsaTec.Helpers.WebEditInfo info;

        public WebEditFileInfo(string localPath, SolsaTec.Helpers.WebEditInfo info)
        {
            this.localPath = localPath;
            this.info = info;
        }
    }
}
