/*
 * Imports the Advapi32 calls that build a SECURITY_DESCRIPTOR. InitializeSecurityDescriptor must
 * run first, then SetSecurityDescriptorDacl. A present but null DACL grants access to everyone.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace SyvoNor.NamedPipe
{
    [SuppressUnmanagedCodeSecurity]
    public class SecurityNative
    {
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool SetSecurityDescriptorDacl(
                ref SECURITY_DESCRIPTOR sd, bool bDaclPresent, System.IntPtr Dacl, bool bDaclDefaulted);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool InitializeSecurityDescriptor(
                out SECURITY_DESCRIPTOR sd, int dwRevision);
    }
}
