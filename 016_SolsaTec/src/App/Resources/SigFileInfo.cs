using System.Collections.Concurrent;
using System.IO;
using Downstream;
using SolsaTec.Common;

namespace App.Resources
{
    /// <summary>
    /// A local object's signature file (delta anchor) and the checksum recorded with it; a missing
    /// signature has no path and checksum -1.
    /// </summary>
    internal class SigFileInfo
    {
        public SigFileInfo(string absolutePath, long crc32)
        {
            AbsolutePath = absolutePath;
            Crc32 = crc32;
        }

        public string AbsolutePath { get; }

        public long Crc32 { get; }

        public bool IsFound()
        {
            return AbsolutePath != null && Crc32 != -1;
        }

        public static SigFileInfo CreateNotFound()
        {
            return new SigFileInfo(null, -1);
        }

        public static SigFileInfo CreateDefault()
        {
            return CreateNotFound();
        }

        public static SigFileInfo Create()
        {
            return CreateNotFound();
        }

        internal static SigFileInfo From(SignatureEntry entry)
        {
            return entry.IsValid() ? new SigFileInfo(entry.Path, entry.Size) : CreateNotFound();
        }
    }

    /// <summary>
    /// The signature-file calls of the 016 generation, kept by <see cref="SignatureFileHelper"/>
    /// (the signature cache of the 017 engine). Files marked in use are being moved into place
    /// and are not built over.
    /// </summary>
    internal static class Crc32Calculator
    {
        private static readonly ConcurrentDictionary<string, bool> InUse = new ConcurrentDictionary<string, bool>();

        /// <summary>Builds the signature of a downloaded or local file's stream.</summary>
        public static SigFileInfo GetFileAnchorInfoFromStream(Stream stream, RenleniaPath path)
        {
            return SigFileInfo.From(SignatureFileHelper.BuildSignature((FileStream)stream, path, false));
        }

        public static SigFileInfo BuildSigFile(FileStream stream, RenleniaPath path)
        {
            return GetFileAnchorInfoFromStream(stream, path);
        }

        /// <summary>Copies an object's existing signature to the signature cache path of <paramref name="path"/>.</summary>
        public static string GetFileAnchorOffsets(string sigFilePath, RenleniaPath path)
        {
            return SignatureFileHelper.CopyFileToSignatureCache(sigFilePath, path);
        }

        public static void MarkFileAsInUse(string sigFilePath)
        {
            if (sigFilePath != null) InUse[sigFilePath] = true;
        }

        /// <summary>Drops the signatures of a sandbox that is no longer bound.</summary>
        public static void UnregisterRootPath(RenleniaPath root)
        {
            SignatureFileHelper.DeleteSignatureDirectory(root);
        }
    }
}

namespace App.Resources
{
    /// <summary>A read-through stream that counts the bytes read (the download size shown in the transfer history).</summary>
    internal sealed class BytesCountStream : System.IO.Stream
    {
        private readonly System.IO.Stream inner;

        public BytesCountStream(System.IO.Stream inner)
        {
            this.inner = inner;
        }

        public long BytesRead { get; private set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = inner.Read(buffer, offset, count);
            BytesRead += n;
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => inner.Length;
        public override long Position { get => BytesRead; set => throw new System.NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace App.Resources
{
    /// <summary>The disk holding a download target has less free space than the file needs.</summary>
    internal class SpaceNotEnoughException : System.IO.IOException
    {
        public SpaceNotEnoughException(string path, long requiredBytes)
            : base("Not enough free space for " + requiredBytes + " bytes at " + path)
        {
            Path = path;
            RequiredBytes = requiredBytes;
        }

        public string Path { get; }

        public long RequiredBytes { get; }
    }
}

namespace App.Resources
{
    /// <summary>
    /// Whether this process may change a file or create entries in a folder before a download
    /// writes there. Where the file system keeps Windows ACLs the current user's rules decide; a
    /// read-only file never allows writing.
    /// </summary>
    internal static class FileSystemAccessCheck
    {
        public static bool HasAccess(Pri.LongPath.FileSystemInfo info, System.Security.AccessControl.FileSystemRights rights)
        {
            if (!info.Exists)
            {
                return false;
            }
            bool isDirectory = (info.Attributes & System.IO.FileAttributes.Directory) != 0;
            if (!isDirectory && (info.Attributes & System.IO.FileAttributes.ReadOnly) != 0
                && (rights & System.Security.AccessControl.FileSystemRights.Write) != 0)
            {
                return false;
            }
            try
            {
                System.Security.AccessControl.FileSystemSecurity security = isDirectory
                    ? (System.Security.AccessControl.FileSystemSecurity)new System.IO.DirectoryInfo(info.FullName).GetAccessControl()
                    : new System.IO.FileInfo(info.FullName).GetAccessControl();
                var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                bool allowed = false;
                foreach (System.Security.AccessControl.FileSystemAccessRule rule in
                         security.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)))
                {
                    if (!(identity.User.Equals(rule.IdentityReference) || identity.Groups.Contains(rule.IdentityReference))
                        || (rule.FileSystemRights & rights) == 0)
                    {
                        continue;
                    }
                    if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Deny)
                    {
                        return false;
                    }
                    allowed = true;
                }
                return allowed;
            }
            catch (System.Exception e) when (e is System.PlatformNotSupportedException || e is System.NotImplementedException
                                             || e is System.NotSupportedException)
            {
                // No ACLs on this file system: the read-only check above is all there is.
                return true;
            }
        }
    }
}
