/*
 * Represents one mount of a remote folder onto a local folder, identified by an ID, a magic number
 * and the local absolute path. The constructor checks that the path is normalized unless UNC paths
 * are allowed, then derives Name, Identifier and IsPlaceholder. These derived properties carry no
 * JsonProperty attribute, so only the three fields are serialized. Equality compares the path
 * case-insensitively plus ID and magic, and == and != route through Object.Equals.
 */
using Newtonsoft.Json;
using Renlenia.Common;
using SyvoNor.Utils;
using System;
using log4net;
using Pri.LongPath;

using Path = Pri.LongPath.Path;
namespace SolsaTec.Common
{
    /// <summary>
    /// 用户对远程文件夹的一次挂载
    /// 
    /// 每个本地文件夹对应一个远程文件夹
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class NSSandbox
    {
        [JsonProperty]
        private readonly long id;

        [JsonProperty]
        private readonly long magic;

        /// <summary>
        /// 本地磁盘的绝对路径
        /// </summary>
        [JsonProperty]
        private readonly string localAbsPath;


        /// <summary>
        /// With allowUncPath false, a non-normalized path throws ArgumentException; with true, no
        /// path check is made at all.
        /// </summary>
        public NSSandbox(long id, long magic, string localAbsPath, bool allowUncPath = false)
        {
            if (!allowUncPath)
            {
                if (!DirectoryUtils.IsNormalized(localAbsPath, Path.DirectorySeparatorChar))
                {
                    throw new ArgumentException(localAbsPath + "不是已经规范化的路径");
                }
            }
            this.id = id;
            this.magic = magic;
            this.localAbsPath = localAbsPath;
            // Runs after id, magic and localAbsPath are assigned but before Name and Identifier,
            // so the helper sees only the three fields populated.
            IsPlaceholder = Helpers.MirrorHelper.IsMirrorSandbox(this);
            // Name is the last path segment; for example, C:\Sync\Docs gives Docs.
            Name = Path.GetFileName(localAbsPath);
            Identifier = new SandboxIdentifier(id, magic);
        }

        public long ID => id;
        public long Magic => magic;
        public string LocalAbsPath => localAbsPath;
        public SandboxIdentifier Identifier { get; }

        public string Name { get; }

        public bool IsPlaceholder { get; }

        public string ToJson()
        {
            return JsonUtils.SerializeObject(this);
        }

        public static NSSandbox FromJson(string js)
        {
            return JsonUtils.DeserializeObject<NSSandbox>(js);
        }

        public override string ToString()
        {
            return String.Format("{0} ({1})", localAbsPath, id);
        }

        /// <summary>
        /// Checks reference identity, then null, then exact runtime type, then compares the path
        /// ignoring case, and finally id and magic.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if ((object)this == obj)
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
            var s = (NSSandbox)obj;
            if (!localAbsPath.Equals(s.localAbsPath, StringComparison.InvariantCultureIgnoreCase))
                return false;
            if (id != s.id)
                return false;
            if (magic != s.magic)
                return false;
            return true;
        }

        /// <summary>
        /// Builds a 31-multiplier hash over the lowercased path characters, then folds each 64-bit
        /// id and magic into 32 bits by XORing the high half into the low half; for id 1 that gives
        /// 1 ^ 0 = 1. Overflow simply wraps.
        /// </summary>
        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            for (int i = 0; i < localAbsPath.Length; i++)
            {
                result = prime * result + char.ToLowerInvariant(localAbsPath[i]);
            }
            result = prime * result + (int)(id ^ (id >> 32));
            result = prime * result + (int)(magic ^ (magic >> 32));
            return result;
        }

        /// <summary>
        /// Object.Equals returns true for two nulls and false when only one side is null, before
        /// calling the override.
        /// </summary>
        public static bool operator ==(NSSandbox s1, NSSandbox s2)
        {
            return Object.Equals(s1, s2);
        }
        public static bool operator !=(NSSandbox s1, NSSandbox s2)
        {
            return !(s1 == s2);
        }
    }
}
