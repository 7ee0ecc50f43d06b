/*
 * Records one spelling of a directory path together with a version, to describe a change in a
 * directory's letter case. Instances are immutable and compare equal only when both path and
 * version match, so they behave consistently as dictionary keys or set members.
 */
#region

using System;
using Newtonsoft.Json;
using Pri.LongPath;

#endregion

namespace SolsaTec.Common
{
    /// <summary>
    ///     表示一个名称变体,用来描述目录大小写变动
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class DirCaseVariant : IEquatable<DirCaseVariant>
    {
        private readonly string path;
        private readonly long version;

        /// <summary>
        ///     构造一个目录变体
        /// </summary>
        /// <param name="path">
        ///     目录路径,这个路径必须以 / 开头
        /// </param>
        /// <param name="version">
        ///     这个变体的版本
        /// </param>
        public DirCaseVariant(string path, long version)
        {
            // With no parameterless constructor, Json.NET builds instances through this
            // constructor, matching its path and version parameters to the JSON names.
            this.path = path;
            this.version = version;
        }

        /// <summary>
        ///     该变体的目录路径
        /// </summary>
        [JsonProperty("path")]
        public string Path
        {
            get
            {
                return path;
            }
        }

        /// <summary>
        ///     该变体的版本
        /// </summary>
        [JsonProperty("version")]
        public long Version
        {
            get
            {
                return version;
            }
        }

        #region IEquatable<DirCaseVariant> Members

        /// <summary>
        ///     判断一个 <see cref="DirCaseVariant" /> 是否和当前对象相等
        /// </summary>
        /// <param name="other">
        ///     目标 <see cref="DirCaseVariant" />
        /// </param>
        /// <returns>
        ///     <c>true</c> 如果两个变体拥有相等的路径和版本,
        ///     否则 <c>false</c>
        /// </returns>
        public bool Equals(DirCaseVariant other)
        {
            if (other != null)
            {
                // Uses ordinal, case-sensitive string equality, so "/Docs" and "/docs" at the same
                // version are different variants.
                if (Path == other.Path)
                {
                    return Version == other.Version;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        ///     返回该目录变体对应的 <see cref="RenleniaPath" />
        /// </summary>
        public RenleniaPath ToRenleniaPath(NSSandbox sandbox)
        {
            return RenleniaPath.FromRenleniaPath(sandbox, Path);
        }

        public override string ToString()
        {
            return string.Format("path: {0}, version: {1}", Path, Version);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DirCaseVariant);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal variants always hash
            // alike; the first product is a fixed seed that unchecked lets the compiler fold
            // despite overflow.
            return (unchecked(-1208542798*-1521134295) + Path.GetHashCode())*-1521134295 + Version.GetHashCode();
        }
    }
}
