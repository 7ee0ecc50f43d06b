/*
 * Base for uploaders, with a check that a local file's digest equals a given base64 hash and a
 * helper that appends a source file name to a destination path.
 */
using System.Text;
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using Pri.LongPath;

namespace SolsaTec.Exe.Upstream
{
    using global::Downstream;
    using System;

    public abstract class UploaderBase
    {
        protected UploaderBase() {
        }
        protected bool HashEquals(RenleniaPath path, string sha256HashBase64) {
            DigestBuilder builder = DigestBuilder.Create(path.ToAbsolutePath());
            builder.Append2();
            return sha256HashBase64.Equals(builder.Digest.HashBase64);
        }
        protected string CombineRenleniaPath(string src, string dest) {
            // The destination may not be root; the file name is joined after a pooled separator
            // string.
            SyvoNor.Utils.Preconditions.CheckArgument(!RenleniaPathHelper.IsRootPath(dest));
            string fileName = Path.GetFileName(src);
            return new StringBuilder(dest).Append(StringPool.GetString(48275)).Append(fileName).ToString();
        }
    }
}
