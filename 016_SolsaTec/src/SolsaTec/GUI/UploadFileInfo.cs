/*
 * Carries one upload's sandbox identifier and its nsPath, srcPath and sandboxName strings as
 * public fields; UploadFiles stores lists of these as JSON.
 */
using System;
using SolsaTec.Shared;

namespace SolsaTec.GUI {
    public class UploadFileInfo : EventArgs {
        public SandboxIdentifier identifier;
        public string nsPath;
        public string srcPath;
        public string sandboxName;

        public UploadFileInfo(SandboxIdentifier identifier, string nsPath, string srcPath, string sandboxName) {
            this.identifier = identifier;
            this.nsPath = nsPath;
            this.srcPath = srcPath;
            this.sandboxName = sandboxName;
        }
    }
}
