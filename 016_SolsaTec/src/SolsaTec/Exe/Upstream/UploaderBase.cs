using System.Text;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
namespace SolsaTec.Exe.Upstream
{
    public abstract class UploaderBase
    {
        /// <summary>
        /// Hashes the local file and compares it case-sensitively with the expected Base64 SHA-256
        /// digest.
        /// </summary>
        protected bool HashEquals(RenleniaPath path, string sha256HashBase64)
        {
            using (System.IO.FileStream fis = File.OpenRead(path.ToAbsolutePath()))
            {
                ContentHasher hashHelper = ContentHasher.Create(fis);
                hashHelper.ProcessStream();
                return sha256HashBase64.Equals(hashHelper.Digest.Sha256HashBase64);
            }
        }

        /// <summary>
        /// Appends the file name of src to dest using the Renlenia separator, e.g. src "x/y/f.txt"
        /// and dest "/docs" give "/docs" + separator + "f.txt"; dest must not be the root.
        /// </summary>
        protected string CombineRenleniaPath(string src, string dest)
        {
            Preconditions.CheckArgument(!RenleniaPathHelper.IsRootPath(dest));
            string afn = Path.GetFileName(src);
            return new StringBuilder(dest).Append(Constants.RENLENIA_PATH_SEPARATOR).Append(
                afn).ToString();
        }
    }
}
