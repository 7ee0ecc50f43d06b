/*
 * Downstream command that carries the SandboxInfo of a newly bound sandbox. Its base path is the
 * sandbox root, and DownstreamCommandQueue searches for it to drop duplicate binds.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using System;

namespace SolsaTec.Context {
    /// <summary> 当用户绑定新沙盒时, 将创建此命令 </summary>
    [Serializable]
    public class DownstreamBindSandboxCommand : DownstreamCommand {
        public DownstreamBindSandboxCommand(SandboxInfo sndInfo) : base(RenleniaPath.GetRoot(sndInfo.Sandbox)) {
            SandboxInfo = sndInfo;
        }

        public SandboxInfo SandboxInfo { get; }

        public override String ToString() {
            return string.Format(GlobalStrings.Context_BindSandbox, SandboxInfo);
        }
    }
}
