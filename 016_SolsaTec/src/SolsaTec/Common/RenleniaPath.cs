/*
 * Represents a location inside a sandbox as a '/'-separated path rooted at "/", paired with its
 * local absolute path. The static factories build an instance in one of two ways. One strips the
 * sandbox's LocalAbsPath prefix from a local path, the other joins a sandbox path onto
 * LocalAbsPath. All of them end in the private constructor, which rejects paths that are not
 * normalized. Ancestor checks and ordering compare only the path strings. Equality and hashing
 * also include the sandbox and ignore case unless a case-sensitive overload or
 * RenleniaPathEqualityComparer is used.
 */
using log4net;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SolsaTec.Common
{
    /// <summary>
    /// Renlenia's version of Path.
    /// </summary>
    public class RenleniaPath : IComparable<RenleniaPath>
    {
        public const int MAX_LONG_PATH_LENGTH = 32000;
        public const int MAX_LONG_DIRECTORY_PATH_LENGTH = 32000;
        public const int MAX_FILENAME_LENGTH = 255;

        public const char RENLENIA_PATH_SEPCHAR = '/';
        public const string RENLENIA_PATH_SEPERATOR = "/";

        public const string RENLENIA_ROOT_PATH = "/";
        /// <summary>
        /// Compared with the UTF-8 byte count of the path, not its character count, so non-ASCII
        /// names reach the limit with fewer characters.
        /// </summary>
        public const int MAX_UTF8BYTES_LEN = 767;

        static private readonly ILog log = LogManager.GetLogger(
            typeof(RenleniaPath));
        
        /// <summary>
        /// Matches one or more segments, each a '/' followed by at least one character that is not
        /// one of / \ : * ? " &gt; &lt; |. A lone root "/", empty segments and a trailing '/' all
        /// fail to match.
        /// </summary>
        public static readonly Regex SERVER_ACCEPT_PATH_PATTERN = new Regex(
            "^(/[^/\\\\:\\*\\?\"><|]+)+$", RegexOptions.Compiled);

        /// <summary>
        /// Rejects the same nine characters the server pattern excludes, plus the control
        /// characters 0 to 31 and DEL (127). Every other character, including non-ASCII letters, is
        /// allowed.
        /// </summary>
        public static bool IsAllowedNameChar (char c)
        {
            switch (c)
            {
                case '/':
                case '\\':
                case ':':
                case '*':
                case '?':
                case '"':
                case '>':
                case '<':
                case '|':
                    return false;
            }
            if (c <= 31 || c == 127)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the first LocalAbsPath.Length characters and turns local separators into '/'. On
        /// Windows, with LocalAbsPath C:\S, the path C:\S\a\b gives /a/b and C:\S gives "", which
        /// becomes the root. C:\Sx\y leaves x/y, which fails the leading-slash check and throws
        /// ArgumentException.
        /// </summary>
        public static RenleniaPath FromAbsolutePath(NSSandbox sandbox, string absolutePath)
        {
            var renleniaPath = absolutePath.Substring(sandbox.LocalAbsPath.Length);
            if (string.IsNullOrEmpty(renleniaPath))
            {
                renleniaPath = RENLENIA_ROOT_PATH;
            }
            else
            {
                renleniaPath = renleniaPath.Replace(Path.DirectorySeparatorChar, RenleniaPath.RENLENIA_PATH_SEPCHAR);
            }
            if (!renleniaPath.StartsWith(RenleniaPath.RENLENIA_ROOT_PATH,
                    StringComparison.Ordinal))
            {
                throw new ArgumentException("Unrelated path : " + absolutePath);
            }
            return new RenleniaPath(sandbox, renleniaPath, absolutePath);
        }

        /// <summary>
        /// Requires a non-empty path that starts with '/' and has no trailing '/', unless it is the
        /// root. The root maps to LocalAbsPath unchanged. Any other path loses its leading '/',
        /// gets local separators and is joined onto LocalAbsPath, so /a/b becomes LocalAbsPath\a\b
        /// on Windows.
        /// </summary>
        public static RenleniaPath FromRenleniaPath(NSSandbox sandbox, string renleniaPath)
        {
            sandbox = Preconditions.CheckNotNull (sandbox);
            Preconditions.CheckArgument(!String.IsNullOrEmpty (renleniaPath));
            Preconditions.CheckArgument (renleniaPath.StartsWith ("/", StringComparison.Ordinal));
            Preconditions.CheckArgument (renleniaPath.Length == 1 || !renleniaPath.EndsWith ("/", StringComparison.Ordinal));
            string absPath = null;
            if (renleniaPath.Equals(RENLENIA_ROOT_PATH))
            {
                absPath = sandbox.LocalAbsPath;
            } else { 
                var relativePath = renleniaPath.Substring(1).Replace('/', Path.DirectorySeparatorChar); //Get rid of '/' prefix
                absPath = Path.Combine(sandbox.LocalAbsPath, relativePath);
            }
            return new RenleniaPath(sandbox, renleniaPath, absPath);
        }

        /// <summary>
        /// Adds '/' between the parts only when the directory is not the root: ("/", "x") gives /x
        /// and ("/a", "x") gives /a/x. The result then passes the checks of the one-argument
        /// overload.
        /// </summary>
        public static RenleniaPath FromRenleniaPath(NSSandbox sandbox, String dirPath, String fileName)
        {
            Preconditions.CheckArgument(!String.IsNullOrEmpty(dirPath), "Invalid dirPath");
            Preconditions.CheckArgument(!String.IsNullOrEmpty(fileName), "Invalid dirPath");
            Preconditions.CheckArgument(dirPath.StartsWith("/", StringComparison.Ordinal), "Path should begins with /");
            Preconditions.CheckArgument(dirPath.Length == 1 || !dirPath.EndsWith("/", StringComparison.Ordinal));
            Preconditions.CheckArgument(!fileName.StartsWith("/", StringComparison.Ordinal), "Path doesn't start with /");

            var path = dirPath;
            if (!dirPath.Equals(RENLENIA_ROOT_PATH))
            {
                path += "/";
            }
            path += fileName;
            return RenleniaPath.FromRenleniaPath(sandbox, path);
        }

        /// <summary>
        /// Builds a new NSSandbox from the identifier's ID and Magic and the directory that
        /// contains absPath. It keeps renleniaPath and absPath exactly as given and does not derive
        /// either from the other.
        /// </summary>
        public static RenleniaPath FromObjectNotSynced(SandboxIdentifier identifier,
                string absPath, string renleniaPath)
        {
            Preconditions.CheckNotNull(identifier, "Invalid identifier");
            Preconditions.CheckArgument(renleniaPath.StartsWith(RENLENIA_ROOT_PATH, StringComparison.Ordinal),
                    "Path " + renleniaPath + " doesn't begin with /");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), absPath + " is not absolute path.");
            return new RenleniaPath(new NSSandbox(identifier.ID, identifier.Magic, Path.GetDirectoryName(absPath)),
                    renleniaPath, absPath);
        }

        public static RenleniaPath GetRoot ( NSSandbox sandbox )
        {
            return RenleniaPath.FromRenleniaPath (sandbox, RENLENIA_ROOT_PATH);
        }

        /// <summary>
        /// Returns null when there is no sandbox. Otherwise it gives the same result as
        /// FromAbsolutePath.
        /// </summary>
        public static RenleniaPath GetRenleniaPath(NSSandbox sandbox, string absLocalPath)
        {
            if (sandbox != null)
            {
                return RenleniaPath.FromAbsolutePath(sandbox, absLocalPath);
            }
            return null;
        }
        public override int GetHashCode()
        {
            return GetHashCode(false);
        }

        /// <summary>
        /// Starts from 31 plus the sandbox hash, then folds in each character as result * 31 + c.
        /// Characters are lowercased unless caseSensitive is set, so by default paths that differ
        /// only in case get the same hash. For the root "/" with sandbox hash h, the result is (31
        /// + h) * 31 + 47.
        /// </summary>
        public int GetHashCode(bool caseSensitive)
        {
            int prime = 31;
            int result = prime + sandbox.GetHashCode();
            for (int i = 0; i < renleniaPath.Length; i++)
            {
                result = result * prime + (caseSensitive ? renleniaPath[i] : char.ToLower(renleniaPath[i]));
            }
            return result;
        }

        public override string ToString()
        {
            return "{Path=" + renleniaPath + ", Sandbox=" + (sandbox == null ? null : sandbox.ToString()) + "}";
        }

        public string ToAbsolutePath()
        {
            return absPath;
        }

        /// <summary>
        /// Check if the current renlenia path represent the root path.
        /// </summary>
        /// <returns>true if the current renlenia path represent the root path, false otherwise</returns>
        public bool IsRoot
        {
            get {
                return renleniaPath.Equals(RENLENIA_ROOT_PATH);
            }
        }

        /// <summary>
        /// Puts the sandbox name directly in front of the path with no separator added, giving for
        /// example Name/a/b.
        /// </summary>
        public string ToRenleniaPathWithSandboxName()
        {
            return sandbox.Name + renleniaPath;
        }

        public string ToRenleniaPath()
        {
            return renleniaPath;
        }

        /// <summary>
        /// The UTF-8 bytes are worked out on first use and kept; this is safe to do because
        /// renleniaPath is readonly.
        /// </summary>
        public byte[] ToRenleniaPathUTF8Bytes()
        {
            if (renleniaPathUTF8Bytes == null)
            {
                renleniaPathUTF8Bytes = StringUtils.StringToUTF8Bytes(renleniaPath);
            }
            return renleniaPathUTF8Bytes;
        }

        public NSSandbox Sandbox { get {return sandbox;} }

        /// <summary>
        /// A path counts as its own ancestor, and the root is an ancestor of every path; the two
        /// sandboxes are not compared. For a shorter prefix, the next character of the descendant
        /// must be '/', so /a is an ancestor of /a/b but not of /ab.
        /// </summary>
        private bool IsAncestorOf(RenleniaPath descendant, bool caseSensitive)
        {
            var comparison = caseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;
            if (IsRoot)
            {
                return true;
            }
            if (renleniaPath.Length > descendant.renleniaPath.Length)
            {
                return false;
            }
            if (renleniaPath.Length == descendant.renleniaPath.Length)
            {
                return renleniaPath.Equals (descendant.renleniaPath, comparison);
            }
            if (descendant.renleniaPath.StartsWith(renleniaPath, comparison))
            {
                return descendant.renleniaPath [renleniaPath.Length] == '/';
            }
            return false; 
        }


        /// <summary>
        /// Judge whether the current path is an ancestor of the given descendant node. It is case insensitive
        /// when doing the test.
        /// </summary>
        /// <param name="descendant"> the path to test </param>
        /// <returns> true if and only if the current path is an ancestor of the given descendant node.</returns>
        public bool IsAncestorOf(RenleniaPath descendant)
        {
            return IsAncestorOf (descendant, false);
        }

        /// <summary>
        /// Judge whether the current path is an ancestor of the given descendant node. This judgement
        /// is compliance with that of the server. 
        /// </summary>
        /// <param name="descendant"> the path to test </param>
        /// <returns> True if and only if the current path is an ancestor of the given descendant node and match the way how the
        /// server does the test.</returns>
        public bool IsAncestorOfByServerOrder(RenleniaPath descendant)
        {
            return IsAncestorOf(descendant, true);
        }


        /// <summary>
        /// Cuts the path at its last '/', so /a/b gives /a. For /a the cut falls at index 0, which
        /// would leave an empty string that the factory rejects, so the root is returned instead.
        /// </summary>
        public RenleniaPath GetParent()
        {
            if (IsRoot)
            {
                return null;
            }

            var index = renleniaPath.LastIndexOf(RenleniaPath.RENLENIA_PATH_SEPERATOR, StringComparison.Ordinal);
            if (index == -1)
            {
                throw new ApplicationException(this.renleniaPath + " is an illegal renlenia path.");
            }
            if (index == 0)
            {
                return GetRoot(sandbox);
            }
            else
            {
                return FromRenleniaPath(sandbox, renleniaPath.Substring(0, index));
            }
        }

        /// <summary>
        /// Returns the text after the last '/', so /a/b gives b. A path ending in '/' gives its
        /// last non-empty segment instead, so /a/b/ also gives b.
        /// </summary>
        public string GetName()
        {
            if (IsRoot)
            {
                return null;
            }

            var index = renleniaPath.LastIndexOf(RenleniaPath.RENLENIA_PATH_SEPERATOR, StringComparison.Ordinal);
            if (index == -1)
            {
                throw new ApplicationException(this.renleniaPath + " is an illegal renlenia path.");
            }
            else
            {
                if (index == renleniaPath.Length - 1)
                {
                    var tmp = renleniaPath.Substring(0, renleniaPath.Length - 1);
                    var tmpIndex = tmp.LastIndexOf(RenleniaPath.RENLENIA_PATH_SEPERATOR, StringComparison.Ordinal);
                    if (tmpIndex == -1)
                    {
                        throw new ApplicationException(this.renleniaPath + " is an illegal renlenia path.");
                    }
                    return tmp.Substring (tmpIndex + 1);
                }
                else
                {
                    return renleniaPath.Substring (index + 1);
                }
            }
        }

        /// <summary>
        /// Takes the name from its last dot onward, dot included, so x.tar.gz gives .gz. The root,
        /// names without a dot and names ending in a dot all give an empty string.
        /// </summary>
        public string GetExtension()
        {
            var name = GetName();
            if (name == null)
            {
                return "";
            }
            var index = name.LastIndexOf(".", StringComparison.Ordinal);
            if (index == -1 || index == name.Length -1 )
            {
                return string.Empty;
            }
            return name.Substring (index);
        }

        /// <summary>
        /// The pattern is checked first, so UTF-8 bytes are only computed and cached for paths that
        /// match it. The root never matches, so it is never acceptable.
        /// </summary>
        public bool IsServerAcceptable()
        {
            if (!SERVER_ACCEPT_PATH_PATTERN.IsMatch(this.ToRenleniaPath()))
            {
                return false;
            }
            if (this.ToRenleniaPathUTF8Bytes().Length > MAX_UTF8BYTES_LEN)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty entries are dropped, so /a/b gives [a, b] and the root gives an empty array.
        /// </summary>
        public string[] SplitRenleniaPath()
        {
            return this.ToRenleniaPath().Split(new char[] { RENLENIA_PATH_SEPCHAR }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int CompareTo(RenleniaPath o)
        {
            return CompareTo(o, false);
        }

        /// <summary>
        /// Orders by path string only, ignoring the sandbox, using an ordinal comparison that
        /// ignores case unless caseSensitive is set.
        /// </summary>
        public int CompareTo(RenleniaPath o, bool caseSensitive)
        {
            return String.Compare(renleniaPath, o.renleniaPath,
                          caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Two paths are equal only if they have the same runtime type, equal sandboxes and paths
        /// that CompareTo finds equal with the same case setting. The Equals override ignores case.
        /// </summary>
        public bool Equals (object obj, bool caseSensitive) 
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            if (GetType() != obj.GetType())
            {
                return false;
            }
            RenleniaPath other = (RenleniaPath)obj;
            if (!sandbox.Equals(other.sandbox))
            {
                return false;
            }
            return CompareTo(other, caseSensitive) == 0;
        }
        public override bool Equals(Object obj)
        {
            return Equals (obj, false);
        }

        /// <summary>
        /// Set only in the constructor, so the path part of equality and hashing cannot change once
        /// an instance is stored in a set or dictionary.
        /// </summary>
        private readonly NSSandbox sandbox;
        private readonly string renleniaPath;
        private readonly string absPath;
        private byte[] renleniaPathUTF8Bytes;
        private RenleniaPath(NSSandbox sandbox, string renleniaPath, string absPath)
        {
            // Every factory ends here, so no RenleniaPath exists with a path that fails
            // IsNormalized.
            if (!DirectoryUtils.IsNormalized (renleniaPath, RENLENIA_PATH_SEPCHAR))
            {
                throw new ArgumentException (renleniaPath + " is not normalized.");
            }
            this.sandbox = sandbox;
            this.renleniaPath = renleniaPath;
            this.absPath = absPath;
        }
    }
}

namespace App.Resources
{
    using SolsaTec.Common;

    /// <summary>
    /// Compares and hashes with case sensitivity, unlike RenleniaPath's own Equals and GetHashCode
    /// overrides, so keys that differ only in case stay apart. Two nulls are equal, and a null is
    /// never equal to a non-null path.
    /// </summary>
    internal class RenleniaPathEqualityComparer : IEqualityComparer<RenleniaPath>
    {
        public bool Equals(RenleniaPath nsPath1, RenleniaPath nsPath2)
        {
            if (nsPath1 == null && nsPath2 == null)
            {
                return true;
            }
            else if (nsPath1 == null ^ nsPath2 == null)
            {
                return false;
            }
            return nsPath1.Equals(nsPath2, true);
        }

        public int GetHashCode(RenleniaPath nsPath)
        {
            return nsPath.GetHashCode(true);
        }
    }
}
