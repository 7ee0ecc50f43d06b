/*
 * Represents a queued Scan command for a path. It holds three things: whether every path must be
 * scanned, whether the scan recurses, and the capabilities seen at the last scan. NeedScan answers
 * true whenever forceScanAll is set. Otherwise it skips on-demand population folders and asks for
 * a scan unless the stored caps show read-write access. GetSerializableOpaqueFields saves the
 * flags and caps, and the internal mapping constructor reads them back through ReadFlag and
 * ReadCaps. ScanningPath is lock-guarded progress state that is neither saved nor cloned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using JetBrains.Annotations;
using NotNull = JetBrains.Annotations.NotNullAttribute;

using Renlenia.Common;

using SolsaTec.Common;
using SolsaTec.Context;
using SyvoNor.Utils;

namespace SolsaTec.Context
{
    /// Command class of scanning a renlenia path.
    [Serializable]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class UpstreamScanCommand : UpstreamCommand
    {
        private const string FORCE_SCAN_ALL = "forceScanAll";
        private const string NEED_RECURSIVE_SCAN = "needRecursiveScan";
        private const string CAPS_ON_PATH = "capsOnPath";

        /// <summary>
        /// No clone method copies it, and it is null after deserialization. It is read and written
        /// only through ScanningPath under _syncRoot.
        /// </summary>
        [NonSerialized] private RenleniaPath scanning_path;

        private readonly bool _forceScanAll;

        private readonly IList<CapsOnPath> _permsWhenLastScan;

        private readonly bool _needRecursiveScan;

        /// <summary>
        /// The two- and three-argument constructors set forceScanAll and carry no caps. Only the
        /// caps constructor, or a restored mapping holding false, turns forceScanAll off, so
        /// NeedScan looks at permissions only in those cases.
        /// </summary>
        public UpstreamScanCommand(RenleniaPath path,
            UpstreamCommandDestination dest) : this(path,
            dest, true, true, Array.Empty<CapsOnPath>())
        {
        }

        public UpstreamScanCommand(RenleniaPath path,
            UpstreamCommandDestination dest,
            bool needRecursiveScan) : this(path,
            dest, true, needRecursiveScan, Array.Empty<CapsOnPath>())
        {
        }

        public UpstreamScanCommand(RenleniaPath path,
            UpstreamCommandDestination dest,
            IList<CapsOnPath> permsWhenLastScan) : this(path,
            dest, false, true, permsWhenLastScan)
        {
        }

        /// <summary>
        /// Rebuilds the command from the opaque fields GetSerializableOpaqueFields saved; a missing
        /// flag reads as true (scan all, recursively) and missing caps as none.
        /// </summary>
        internal UpstreamScanCommand(RenleniaPath path,
            UpstreamCommandDestination dest,
            Dictionary<string, object> passingMapping) : this(path,
            dest,
            ReadFlag(passingMapping, FORCE_SCAN_ALL),
            ReadFlag(passingMapping, NEED_RECURSIVE_SCAN),
            ReadCaps(path.Sandbox, passingMapping))
        {
        }

        /// <summary>
        /// A missing key or null value reads as true. Any other value goes through
        /// Convert.ToBoolean, so a boxed bool, a number or a string such as "False" works, and a
        /// value that cannot be converted throws.
        /// </summary>
        private static bool ReadFlag(Dictionary<string, object> passingMapping, string key)
        {
            return !passingMapping.TryGetValue(key, out var value) || value == null || Convert.ToBoolean(value);
        }

        private static IList<CapsOnPath> ReadCaps(NSSandbox sandbox, Dictionary<string, object> passingMapping)
        {
            if (!passingMapping.TryGetValue(CAPS_ON_PATH, out var value) || value == null)
            {
                return Array.Empty<CapsOnPath>();
            }
            // Uses the value directly if it is already a sequence of beans; otherwise
            // Newtonsoft.Json converts it into a bean array. Each bean then becomes a CapsOnPath
            // in the path's sandbox.
            var beans = value as IEnumerable<CapsOnPathBean>
                        ?? Newtonsoft.Json.Linq.JToken.FromObject(value).ToObject<CapsOnPathBean[]>();
            return beans.Select(bean => new CapsOnPath(sandbox, bean)).ToList();
        }

        /// <summary>
        /// Not readonly and NonSerialized, so deserialization leaves it null. The OnDeserialized
        /// hook below recreates it before ScanningPath can lock on it.
        /// </summary>
        [NonSerialized] private object _syncRoot = new object();

        [OnDeserialized]
        private void OnDeserializedRestoreSyncRoot(StreamingContext context)
        {
            this._syncRoot = new object();
        }

        private UpstreamScanCommand(
            [NotNull] RenleniaPath path,
            [NotNull] UpstreamCommandDestination dest,
            bool forceScanAll, bool needRecursiveScan,
            [NotNull] IList<CapsOnPath> permsWhenLastScan)
            : base(path, UpstreamCommandType.Scan, dest)
        {
            // The list is stored as given, not copied, so both clone methods share it with the
            // original.
            var permsWhenLastScanChecked = Preconditions.CheckNotNull(permsWhenLastScan);
            this._forceScanAll = forceScanAll;
            this._permsWhenLastScan = permsWhenLastScan;
            this._needRecursiveScan = needRecursiveScan;
        }

        public bool NeedScan(RenleniaPath path)
        {
            if (this._forceScanAll)
            {
                return true;
            }
            
            // The root path is never tested as an on-demand population directory.
            if (!path.IsRoot)
            {
                if (CloudFileUtils.IsOnDemandPopulationDir(path.ToAbsolutePath()))
                {
                    return false;
                }
            }
            
            // The path's caps come from the last-scan list, and a scan is needed whenever they
            // lack read-write access.
            return
                !SandboxACL.HasReadWriteCap(NSSandboxContext.GetPathCaps(path, this._permsWhenLastScan));
        }

        public bool NeedRecursiveScan => this._needRecursiveScan;

        public RenleniaPath ScanningPath
        {
            get { lock (_syncRoot) { return this.scanning_path; } }
            set { lock (_syncRoot) { this.scanning_path = value; } }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Caps: ");

            #region addition caps information

            foreach (var caps in this._permsWhenLastScan)
            {
                sb.Append(caps)
                 .Append("\n");
            }

            sb.Append("\n");

            #endregion

            return string.Format("Caps on on '{0}' objects: \n", this.RenleniaPath)
                   + string.Format("Command type: '{0}'\n", Type)
                   + string.Format("Command destination:{0}\n", Destination)
                   + string.Format("Caps at Last Scan:{0}\n", sb);
        }

        /// <summary>
        /// Both flags and the caps list, compared through CapsOnPath.AreEqual, must match on top of
        /// base equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as UpstreamScanCommand;
            if (that != null)
            {
                return base.Equals(obj)
                       && this._forceScanAll == that._forceScanAll
                       && CapsOnPath.AreEqual(this._permsWhenLastScan, that._permsWhenLastScan)
                       && (NeedRecursiveScan == that.NeedRecursiveScan);
            }

            return false;
        }

        /// <summary>
        /// Mixes in each cap in list order but neither flag. Commands that differ only in a flag
        /// therefore share a hash, while Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            foreach (var cap in this._permsWhenLastScan)
            {
                hashCode = hashCode * 31 + cap.GetHashCode();
            }

            return hashCode;
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamScanCommand(newPath, Destination, this._forceScanAll,
                this._needRecursiveScan, this._permsWhenLastScan);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamScanCommand(this.RenleniaPath, dest, this._forceScanAll,
                this._needRecursiveScan, this._permsWhenLastScan);
        }

        /// <inheritdoc />
        public override Dictionary<string, object> GetSerializableOpaqueFields()
        {
            // Caps are saved as CapsOnPathBean copies, the form ReadCaps converts back when
            // rebuilding.
            return new Dictionary<string, object>
            {
                {FORCE_SCAN_ALL, this._forceScanAll}
                , {NEED_RECURSIVE_SCAN, this._needRecursiveScan}
                , {
                    CAPS_ON_PATH, this._permsWhenLastScan
                       .Select(caps => new CapsOnPathBean(caps)).ToArray()
                }
            };
        }
    }
}
