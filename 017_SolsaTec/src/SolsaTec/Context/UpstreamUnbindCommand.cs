/*
 * Represents a queued Unbind command, either for one path or for a whole sandbox, with an optional
 * force flag. The sandbox constructor targets the sandbox root and sets the whole-sandbox flag;
 * the path constructor clears both flags. Both flags take part in Equals, GetHashCode, ToString
 * and the clone methods. GetSerializableOpaqueFields saves them under UNBIND_WHOLE_SANDBOX and
 * FORCE_UNBIND, and the internal mapping constructor restores them.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Common;

namespace SolsaTec.Context
{
    [Serializable]
    public class UpstreamUnbindCommand : UpstreamCommand
    {
        private const string UNBIND_WHOLE_SANDBOX = "unbindWholeSandbox";
        /// <summary>
        /// These strings are the keys in saved mappings. Changing one makes earlier saves restore
        /// that flag as false.
        /// </summary>
        private const string FORCE_UNBIND = "FORCE_UNBIND";

        private readonly bool _unbindWholeSandbox;
        private readonly bool _forceUnbind;

        /// <summary>
        /// Private, so the whole-sandbox flag is set only by the sandbox constructor or copied by
        /// the clones. A whole-sandbox command keeps its flag even if CloneWithNewPath moves it off
        /// the root.
        /// </summary>
        private UpstreamUnbindCommand(RenleniaPath path, UpstreamCommandDestination dest,
            bool unbindWholeSandbox,
            bool forceUnbind)
            : base(path, UpstreamCommandType.Unbind, dest)
        {
            this._unbindWholeSandbox = unbindWholeSandbox;
            this._forceUnbind = forceUnbind;
        }

        public UpstreamUnbindCommand(NSSandbox sandbox, UpstreamCommandDestination dest,
            bool forceUnbind = false)
            : this(RenleniaPath.GetRoot(sandbox), dest, true, forceUnbind)
        {
        }

        public UpstreamUnbindCommand(RenleniaPath path, UpstreamCommandDestination dest)
            : this(path, dest, false, false)
        {
        }


        /// <summary>
        /// Restores from saved fields. A missing key or null value yields false for that flag, and
        /// a stored value that is not a boxed bool throws at the cast. Unlike the scan command's
        /// ReadFlag, an absent flag here reads as false.
        /// </summary>
        internal UpstreamUnbindCommand(RenleniaPath path, UpstreamCommandDestination dest,
            Dictionary<string, object> passingMapping)
            : base(path, UpstreamCommandType.Unbind, dest)
        {
            object unbindWholeSandboxObj;
            if (passingMapping.TryGetValue(UNBIND_WHOLE_SANDBOX, out unbindWholeSandboxObj))
            {
                if (unbindWholeSandboxObj != null)
                {
                    this._unbindWholeSandbox = (bool)unbindWholeSandboxObj;
                }
                else
                {
                    this._unbindWholeSandbox = false;
                }
            }
            else
            {
                this._unbindWholeSandbox = false;
            }

            object forceUnbindObj;
            {
                if (passingMapping.TryGetValue(FORCE_UNBIND, out forceUnbindObj))
                {
                    if (forceUnbindObj != null)
                    {
                        this._forceUnbind = (bool)forceUnbindObj;
                    }
                    else
                    {
                        this._forceUnbind = false;
                    }
                }
                else
                {
                    this._forceUnbind = false;
                }
            }
        }

        public bool UnbindWholeSandbox => this._unbindWholeSandbox;

        public bool ForceUnbind => this._forceUnbind;

        public override string ToString()
        {
            return string.Format("Path: {0}\n", RenleniaPath)
                   + string.Format("Type: {0}\n", Type)
                   + string.Format("Destination:{0}\n",
                       Destination)
                   + string.Format("Unbind whole sandbox:{0}\n",
                       UnbindWholeSandbox)
                   + string.Format("ForceUnbind:{0}\n",
                       ForceUnbind);
        }

        public override int GetHashCode()
        {
            var prime = 31;
            var result = base.GetHashCode();
            // Gives each flag two distinct constants so every flag combination shifts the hash
            // differently. Example with base hash 0: whole sandbox and forced give 31*1+5 = 36,
            // while neither gives 31*3+7 = 100.
            result = prime*result + (this._unbindWholeSandbox ? 1 : 3);
            result = prime*result + (this._forceUnbind ? 5 : 7);
            return result;
        }

        public override bool Equals(object obj)
        {
            // Requires base equality first, then both flags must match.
            if (obj is UpstreamUnbindCommand && base.Equals(obj))
            {
                var that = (UpstreamUnbindCommand) obj;
                if (this._unbindWholeSandbox != that._unbindWholeSandbox)
                    return false;
                if (this._forceUnbind != that._forceUnbind)
                    return false;
                return true;
            }

            return false;
        }


        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamUnbindCommand(newPath, Destination, this._unbindWholeSandbox,
                this._forceUnbind);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamUnbindCommand(this.RenleniaPath, dest, this._unbindWholeSandbox,
                this._forceUnbind);
        }


        /// <inheritdoc />
        public override Dictionary<string, object> GetSerializableOpaqueFields()
        {
            return new Dictionary<string, object>
            {
                {UNBIND_WHOLE_SANDBOX, this.UnbindWholeSandbox},
                {FORCE_UNBIND, ForceUnbind},
            };
        }
    }
}
