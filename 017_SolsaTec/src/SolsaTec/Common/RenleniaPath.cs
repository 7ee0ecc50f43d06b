/*
 * Ties a path inside a sandbox, written with '/' and rooted at "/", to the matching local absolute
 * path. The factory methods derive one form from the other. FromAbsolutePath strips the sandbox's
 * local root and turns local separators into '/'. FromRenleniaPath drops the leading '/' and
 * combines the rest with the local root. Every instance, including those built by GetParent,
 * passes through the private constructor's checks. Equality, hashing and ordering ignore case by
 * default and have case-sensitive overloads, which the Downstream comparer uses.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Common
{
    [Serializable]
    public class RenleniaPath : IComparable<RenleniaPath>
    {
        public const int MAX_LONG_PATH_LENGTH = 32000;
       
        public const int MAX_LONG_DIRECTORY_PATH_LENGTH = 32000;
        public const int MAX_FILENAME_LENGTH = 255;
        public const char RENLENIA_PATH_SEPCHAR = '/';
        public const string RENLENIA_PATH_SEPERATOR = "/";
        public const string RENLENIA_ROOT_PATH = RENLENIA_PATH_SEPERATOR;

        /// <summary>
        /// Upper bound on the UTF-8 byte length of the path that IsServerAcceptable accepts.
        /// </summary>
        public const int MAX_UTF8BYTES_LEN = 767;
        private readonly NSSandbox sandbox;
        private readonly string renleniaPath;
        private readonly string absolutePath;
        private static readonly ILog log = LogManager.GetLogger(typeof (RenleniaPath));
        /// <summary>
        /// Filled on the first call to ToRenleniaPathUTF8Bytes and reused after that; it is the
        /// only field not set by the constructor.
        /// </summary>
        private byte[] renleniaPathUTF8Bytes;

        /// <summary>
        ///     清洗阶段可以通过该正则表达式的文件路径认为是可被服务器接受的路径
        /// </summary>
        public static readonly Regex SERVER_ACCEPT_PATH_PATTERN =
            new Regex(@"^[\p{P}\p{Zs}\p{L}\p{N}\+\.]+$", RegexOptions.Compiled);

        public static bool IsAllowedNameChar(char c)
        {
            // Rejects '/', DEL (127), the characters : * ? \ " < > |, and the control range 0–31;
            // && binds tighter than ||, so the last two tests form one range term. For example 'a'
            // returns true and a tab (9) returns false.
            if (c == '/'
                || c == (char) 127
                || c == ':'
                || c == '*'
                || c == '?'
                || c == '\\'
                || c == '"'
                || c == '<'
                || c == '>'
                || c == '|'
                || c >= (char) 0
                && c <= (char) 31
                )
            {
                return false;
            }
            return true;
        }

        public static RenleniaPath FromAbsolutePath(NSSandbox sandbox, string absolutePath)
        {
            NSSandbox sandbox1 =
                Preconditions.CheckNotNull(sandbox);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absolutePath));
            // The absolute path must lie under the sandbox's local root, otherwise the state check
            // throws with both paths in its message.
            Preconditions.CheckState(DirectoryUtils.IsDescendant
                (sandbox.LocalAbsPath, absolutePath, true), sandbox.LocalAbsPath + " !ISANCESTOR! " + absolutePath);
            // Example: LocalAbsPath "C:\sb" and absolutePath "C:\sb\a\b.txt" leave "\a\b.txt",
            // which becomes "/a/b.txt" below.
            string renleniaPath = absolutePath.Substring(sandbox.LocalAbsPath.Length);
            // When absolutePath equals the local root, nothing remains, so the path becomes the
            // root "/".
            if (string.IsNullOrEmpty(renleniaPath))
                renleniaPath = RENLENIA_PATH_SEPERATOR;
            else
                renleniaPath = renleniaPath.Replace(Path.DirectorySeparatorChar, '/');
            // If the local root ended with a separator, the remainder would lack its leading '/',
            // and this throws.
            if (!renleniaPath.StartsWith(RENLENIA_PATH_SEPERATOR, StringComparison.Ordinal))
            {
                throw new ArgumentException("Error absolute path to renlenia path transition:" + absolutePath);
            }
            return
                new RenleniaPath(sandbox, renleniaPath, absolutePath);
        }

        public static RenleniaPath FromRenleniaPath(NSSandbox sandbox, byte[] pathBytes)
        {
            return
                FromRenleniaPath(sandbox, StringUtils.UTF8BytesToString(pathBytes));
        }

        public static RenleniaPath FromRenleniaPath(NSSandbox sandbox, string renleniaPath)
        {
            NSSandbox sandbox1 =
                Preconditions.CheckNotNull(sandbox);
            // The path must be non-empty and start with '/', and only the root itself may end with
            // '/'.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(renleniaPath));
            Preconditions.CheckArgument(renleniaPath.StartsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal));
            Preconditions.CheckArgument(renleniaPath.Length == 1 ||
                                        !renleniaPath.EndsWith(RENLENIA_ROOT_PATH,
                                            StringComparison.Ordinal));
            string localAbsPath;
            if (renleniaPath.Equals(RENLENIA_ROOT_PATH))
            {
                localAbsPath = sandbox.LocalAbsPath;
            }
            else
            {
                // Example: "/a/b" becomes "a\b" on Windows, and is then combined with the
                // sandbox's local root.
                string realPath = renleniaPath.Substring(1).Replace(RENLENIA_PATH_SEPCHAR, Path.DirectorySeparatorChar);
                localAbsPath = Path.Combine(sandbox.LocalAbsPath, realPath);
            }
            return new RenleniaPath(sandbox, renleniaPath, localAbsPath);
        }

        public static RenleniaPath FromRenleniaPath(NSSandbox sandbox, string dirPath,
            string fileName)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(dirPath),
                "dirPath is empty");
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fileName),
                "fileName is empty");
            Preconditions.CheckArgument(dirPath.StartsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal),
                "dirPath doesn't start with Renlenia ROOT");
            Preconditions.CheckArgument(dirPath.Length == 1 ||
                                        !dirPath.EndsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal));
            Preconditions.CheckArgument(!fileName.StartsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal),
                "filename start with /?");
            // Inserts '/' between the two parts unless dirPath is the root: "/a" + "b" gives
            // "/a/b" and "/" + "b" gives "/b". FromRenleniaPath then checks the joined result
            // again.
            string renleniaPath = dirPath;
            if (!dirPath.Equals(RENLENIA_ROOT_PATH))
                renleniaPath += RENLENIA_ROOT_PATH;
            renleniaPath += fileName;

            return FromRenleniaPath(sandbox, renleniaPath);
        }

        public static RenleniaPath FromObjectNotSynced(SandboxIdentifier identifier, string absPath,
            string renleniaPath, bool allowUncPath = false)
        {
            // The sandbox is rebuilt from the identifier's ID and Magic instead of being passed
            // in.
            SandboxIdentifier sandboxIdentifier = Preconditions.CheckNotNull(identifier, "Sandbox is required");
            Preconditions.CheckArgument(renleniaPath.StartsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal),
                "Rpc path is illegal: " + renleniaPath + "doesn't not startswith /");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), absPath + " should be an absolutePath");

            // The sandbox built here has the parent directory of absPath as its local root. The
            // renleniaPath is not checked against absPath, so the two forms may not correspond.
            return new RenleniaPath(
                new NSSandbox(identifier.ID, identifier.Magic, Path.GetDirectoryName(absPath), allowUncPath),
                renleniaPath,
                absPath);
        }

        public static RenleniaPath GetRoot(NSSandbox sandbox)
        {
            // The root's local path is the sandbox's LocalAbsPath itself.
            return FromRenleniaPath(sandbox, "/");
        }

        private RenleniaPath(NSSandbox sandbox, string renleniaPath, string absolutePath)
        {
            Preconditions.CheckNotNull(sandbox);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(renleniaPath));
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absolutePath));
            Preconditions.CheckArgument(renleniaPath.StartsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal),
                "renleniaPath: " + renleniaPath);
            Preconditions.CheckArgument(Path.IsPathRooted(absolutePath));
            // Beyond being rooted, the path must pass DirectoryUtils.IsNormalized for '/'; the
            // constructor does not check that the two paths correspond.
            if (!DirectoryUtils.IsNormalized(renleniaPath, RENLENIA_PATH_SEPCHAR))
            {
                throw new ArgumentException(renleniaPath + " is not a valid dirPath");
            }
            this.sandbox = sandbox;
            this.renleniaPath = renleniaPath;
            this.absolutePath = absolutePath;
        }

        public override int GetHashCode()
        {
            return GetHashCode(false);
        }

        public int GetHashCode(bool caseSensitive)
        {
            // Starts from 31 plus the sandbox hash and folds in each character with multiplier 31,
            // letting int overflow wrap. For "/a": h = (31+s)*31 + 47, then h*31 + 97. The
            // case-insensitive form lowercases each character, so "/A" and "/a" hash alike,
            // matching the default Equals.
            var prime = 31;
            var hashCode = prime + sandbox.GetHashCode();
            for (int i = 0; i < renleniaPath.Length; i++)
            {
                hashCode = hashCode * prime + (caseSensitive ? renleniaPath[i] : char.ToLowerInvariant(renleniaPath[i]));
            }
            return hashCode;
        }

        /// <summary>
        /// Text of the path followed by the character, so log lines written as
        /// <c>path + ':' + message</c> read as string concatenation.
        /// </summary>
        public static string operator +(RenleniaPath path, char c)
        {
            // A null path contributes nothing, so the result is just the character.
            return (path == null ? string.Empty : path.ToString()) + c;
        }

        public override string ToString()
        {
            // The text includes the sandbox, so it is not a usable path; use ToRenleniaPath for
            // that.
            return string.Format("{0} *sandbox {1}", renleniaPath, sandbox);
        }

        public string ToAbsolutePath()
        {
            return absolutePath;
        }

        public string ToRenleniaPathWithSandboxName()
        {
            // The path already starts with '/', so the result reads like "name/a/b".
            return sandbox.Name + renleniaPath;
        }

        public string ToRenleniaPath()
        {
            return renleniaPath;
        }

        public byte[] ToRenleniaPathUTF8Bytes()
        {
            // Encodes once and returns the same cached array on later calls.
            return renleniaPathUTF8Bytes ??
                   (renleniaPathUTF8Bytes = StringUtils.StringToUTF8Bytes(renleniaPath));
        }

        /// <summary>
        /// Ordinal match against "/", the only form the factories allow to end with '/'.
        /// </summary>
        public bool IsRoot => renleniaPath.Equals(RENLENIA_ROOT_PATH);

        public NSSandbox Sandbox => sandbox;

        /**
     * 当前路径是否是指定路径的祖先
     */

        internal bool IsAncestorOfCore(RenleniaPath nsPath1, bool caseSensitive)
        {
            // Culture-aware comparison here, unlike the ordinal comparison CompareTo uses; the
            // sandbox is not compared, because the public callers check it first.
            var comparison = caseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;
            // The root is an ancestor of every path, itself included.
            if (IsRoot)
                return true;
            if (renleniaPath.Length > nsPath1.renleniaPath.Length)
                return false;

            // A path of the same length counts as its own ancestor only if the text is equal.
            if (renleniaPath.Length == nsPath1.renleniaPath.Length)
                return renleniaPath.Equals(nsPath1.renleniaPath, comparison);

            // The prefix must be followed by '/': "/a" against "/a/b" has '/' at index 2 and gives
            // true, while "/a" against "/ab" has 'b' there and gives false.
            return nsPath1.renleniaPath.StartsWith(renleniaPath, comparison) &&
                   nsPath1.renleniaPath[renleniaPath.Length] == RENLENIA_PATH_SEPCHAR;
        }

        public bool IsAncestorOf(RenleniaPath descendant)
        {
            RenleniaPath nsPath = Preconditions.CheckNotNull(descendant);
            // Paths from different sandboxes make this throw instead of returning false.
            Preconditions.CheckArgument(sandbox.Equals(descendant.sandbox),
                string.Format("sanboxes of ns paths {0} and {1} are not the same", this, descendant));

            return IsAncestorOfCore(descendant, false);
        }

        public bool IsAncestorOfByServerOrder(RenleniaPath descendant)
        {
            var n = Preconditions.CheckNotNull(descendant);
            Preconditions.CheckArgument(sandbox.Equals(descendant.sandbox),
                string.Format("sanboxes of ns paths {0} and {1} are not the same", this, descendant));

            // Same test as IsAncestorOf but case-sensitive.
            return IsAncestorOfCore(descendant, true);
        }

        public RenleniaPath GetParent()
        {
            if (IsRoot)
            {
                // The root has no parent.
                return null;
            }
            var lastIndexOf = renleniaPath.LastIndexOf(RENLENIA_PATH_SEPCHAR);

            if (lastIndexOf == -1) {
                throw new ApplicationException(renleniaPath + " Syntax Error");
            }

            // A single segment such as "/a" has its only '/' at index 0, so its parent is the
            // root.
            if (lastIndexOf == 0)
            {
                return GetRoot(sandbox);
            }

            // Example: "/a/b" gives "/a".
            var parentRenleniaPath = renleniaPath.Substring(0, lastIndexOf);
            // The parent's local path is cut at the last local separator. This assumes the
            // absolute path has one component per path segment, matching the Renlenia path.
            lastIndexOf = absolutePath.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastIndexOf == -1) {
                throw new ApplicationException(absolutePath + " Syntax Error");
            }

            var parentAbsolutePath = absolutePath.Substring(0, lastIndexOf);
            return
                new RenleniaPath(Sandbox, parentRenleniaPath,
                    parentAbsolutePath);
        }

        public RenleniaPath GetChild(string childName)
        {
            // The name is appended with '/', and the result passes the full FromRenleniaPath
            // checks.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(childName), "childName is empty");
            return FromRenleniaPath(sandbox, renleniaPath, childName);
        }

        /**
     * 该方法会模拟windows下的路径解析行为
     * Root路径解析结果为null而不抛出错误
     * Note: 解析路径名称的工作量应该极小，我们不应该优化它
     */

        public string GetName()
        {
            if (IsRoot)
            {
                return null;
            }
            var lastIndexOf = renleniaPath.LastIndexOf(RENLENIA_PATH_SEPCHAR);

            if (lastIndexOf == -1)
            {
                throw new ApplicationException(renleniaPath + " Syntax Error");
            }
            // Handles a trailing '/', as in "/a/b/", by cutting it off and taking "b".
            if (lastIndexOf == renleniaPath.Length - 1)
            {
                //如果最后一个分隔符在最后的位置，说明这个路径的末位是分隔符，需要回溯一个一个字符
                var tempName = renleniaPath.Substring(0, renleniaPath.Length - 1);
                var lastName = tempName.LastIndexOf(RENLENIA_PATH_SEPCHAR);
                if (lastName == -1)
                    throw new ApplicationException(renleniaPath + " Syntax Error");
                return tempName.Substring(lastName + 1);
            }
            // Example: "/a/b.txt" gives "b.txt".
            return renleniaPath.Substring(lastIndexOf + 1);
        }

        public string GetExtension()
        {
            var name = GetName();
            // The root has no name and so no extension.
            if (name == null)
                return string.Empty;

            var lastIndexOf = name.LastIndexOf('.');
            // Returns the dot as well, so "b.txt" gives ".txt". A name with no dot, or one ending
            // in a dot like "b.", gives empty. ".bashrc" has its dot at index 0 and returns
            // ".bashrc" whole.
            if (lastIndexOf == -1 || lastIndexOf == name.Length - 1)
                return string.Empty;
            return name.Substring(lastIndexOf);
        }

        /**
     * 如果该路径可以被服务器接受则返回true,该方法应该被用于清洗阶段清洗路径
     */

        public bool IsServerAcceptable()
        {
            // The pattern allows only punctuation (which covers '/'), space separators, letters,
            // digits, '+' and '.'; a symbol such as '$' fails the match.
            if (!SERVER_ACCEPT_PATH_PATTERN.IsMatch(renleniaPath))
            {
                return false;
            }
            // Calling this fills the cached UTF-8 bytes as a side effect.
            if (ToRenleniaPathUTF8Bytes().Length > MAX_UTF8BYTES_LEN)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The same segments as SplitRenleniaPath, without an array of strings.
        /// </summary>
        public SpanSplitEnumerator<char> SplitRenleniaPathAsSpan()
        {
            // ToCharArray copies the string first. Empty entries are removed, so the empty text
            // before the leading '/' is skipped and the root yields no segments.
            return new ReadOnlySpan<char>(renleniaPath.ToCharArray()).Split(RENLENIA_PATH_SEPCHAR, StringSplitOptions.RemoveEmptyEntries);
        }

        public string[] SplitRenleniaPath()
        {
            // "/a/b" gives ["a", "b"] and "/" gives an empty array.
            return renleniaPath.Split(new[] {RENLENIA_PATH_SEPCHAR},
                StringSplitOptions.RemoveEmptyEntries);
        }

        public int CompareTo(RenleniaPath o)
        {
            return CompareTo(o, false);
        }

        public int CompareTo(RenleniaPath o, bool caseSensitive)
        {
            // Compares only the path text with ordinal rules and ignores the sandbox: "/A" against
            // "/a" gives 0 when case-insensitive.
            return string.Compare(renleniaPath, o.renleniaPath,
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(object obj, bool caseSensitive)
        {
            if (ReferenceEquals(this, obj)) return true;
            // Requires exactly the same runtime type, then equal sandboxes, then equal paths under
            // the chosen case rule.
            if (obj == null || GetType() != obj.GetType()) return false;

            var that = (RenleniaPath) obj;

            if (!sandbox.Equals(that.sandbox)) return false;
            return CompareTo(that, caseSensitive) == 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj, false);
        }
    }
}

namespace Downstream
{
    /// <summary>
    /// Case-sensitive equality for RenleniaPath keys, so "/A" and "/a" are distinct here although
    /// the default Equals treats them as equal.
    /// </summary>
    internal sealed class RenleniaPathComparer : IEqualityComparer<RenleniaPath>
    {
        /// <summary>
        /// The single instance is created on first access to Instance.
        /// </summary>
        private static readonly Lazy<RenleniaPathComparer> INSTANCE =
            new Lazy<RenleniaPathComparer>(() => new RenleniaPathComparer());

        private RenleniaPathComparer()
        {
        }

        public static RenleniaPathComparer Instance => INSTANCE.Value;

        public bool Equals(RenleniaPath nsPath1, RenleniaPath nsPath2)
        {
            // Two nulls are equal; a null and a non-null path are not.
            if (nsPath1 == null && nsPath2 == null) return true;
            if (nsPath1 == null || nsPath2 == null) return false;

            return nsPath1.Equals(nsPath2, true);
        }

        public int GetHashCode(RenleniaPath nsPath)
        {
            // Uses the case-sensitive hash to stay consistent with the case-sensitive Equals
            // above.
            return nsPath.GetHashCode(true);
        }
    }
}
