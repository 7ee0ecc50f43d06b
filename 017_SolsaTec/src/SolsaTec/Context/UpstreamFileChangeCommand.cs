/*
 * Represents a queued request to upload a changed file, and decides under a lock whether that
 * upload should happen now. ShouldUploadWhenLocked compares the stored last-modify tick count with
 * the one the caller observed. The first call only seeds the stored value. Later calls return true
 * once the observed time differs and more than the upload interval has passed since the stored
 * time. The clone methods carry the stored time into the new command, but it is NonSerialized and
 * absent from the opaque fields.
 */
namespace SolsaTec.Context
{
    using System;
    using System.Collections.Generic;

    using SolsaTec.Common;

    [Serializable]
    public class UpstreamFileChangeCommand : UpstreamCommand
    {
        /// <summary>
        /// time in ticks of last file operation. 0 indicate unknown.
        /// negative value indicates unknown and postpone change accepted in
        /// the last time.
        /// </summary>
        /// <see cref="DateTime.Ticks"/>
        /// <see cref="TimeSpan.Ticks"/>
        [NonSerialized]
        private long _lastModifyTimeUtcTicks;
        /// <summary>
        /// Guards _lastModifyTimeUtcTicks so that ShouldUploadWhenLocked reads, compares and
        /// updates it as one step.
        /// </summary>
        private readonly object _syncRoot = new object();

        public UpstreamFileChangeCommand(RenleniaPath path, UpstreamCommandDestination dest)
            : base(path, UpstreamCommandType.FileChange, dest)
        {
        }

        /// <summary>
        /// Used only by the clone methods, so a copy keeps the tracked modify time; the public
        /// constructor leaves it at zero, which means unknown.
        /// </summary>
        private UpstreamFileChangeCommand(
            RenleniaPath path, UpstreamCommandDestination dest, long lastCtime)
            : base(path, UpstreamCommandType.FileChange, dest)
        {
            this._lastModifyTimeUtcTicks = lastCtime;
        }

        public bool ShouldUploadWhenLocked(long lastModifyTimeUtcTicks, TimeSpan autoUploadInterval)
        {
            lock (_syncRoot)
            {
                // Only commands bound for either end of the execution queue are eligible; any
                // other destination returns false without touching the stored time.
                switch (Destination)
                {
                    case UpstreamCommandDestination.ExecutionQueueTail:
                    case UpstreamCommandDestination.ExecutionQueueHead:
                        break;

                    default:
                        return false;
                }

                // An unknown stored time (zero or negative) is seeded one second before the
                // observed time, clamped at zero, and the call declines. Example: observed
                // 50,000,000 ticks stores 40,000,000, since one second is 10,000,000 ticks.
                // Observed 5,000,000 stores 0, so the next call seeds again.
                if (this._lastModifyTimeUtcTicks <= 0)
                {
                    this._lastModifyTimeUtcTicks =
                        Math.Max(0, lastModifyTimeUtcTicks - TimeSpan.FromSeconds(1).Ticks);
                    return false;
                }

                // Because the seed sits one second early, the next call with the same observed
                // time still differs, so an unchanged file uploads once the interval has passed.
                // On success the stored time becomes the observed one, so the same observation
                // does not trigger twice in a row.
                if (this._lastModifyTimeUtcTicks != lastModifyTimeUtcTicks)
                {
                    if (DateTime.UtcNow.Ticks - this._lastModifyTimeUtcTicks >
                        autoUploadInterval.Ticks)
                    {
                        this._lastModifyTimeUtcTicks = lastModifyTimeUtcTicks;
                        return true;
                    }
                }

                return false;
            }
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamFileChangeCommand(newPath, Destination, this._lastModifyTimeUtcTicks);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamFileChangeCommand(this.RenleniaPath, dest,
                this._lastModifyTimeUtcTicks);
        }

        public override string ToString()
        {
            return
                $"Renlenia Path: {this.RenleniaPath}, Type: {Destination}, lastMtimeUtcTicks: {this._lastModifyTimeUtcTicks}";
        }

        /// <summary>
        /// The tracked modify time is not among the opaque fields, and because it is NonSerialized
        /// it reads as zero after deserialization.
        /// </summary>
        public override Dictionary<string, object> GetSerializableOpaqueFields()
        {
            return EMPTY_DICTIONARY;
        }
    }
}
