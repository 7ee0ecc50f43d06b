using System;
using System.Collections.Generic;
using SolsaTec.Common;
using SolsaTec.Event;
using Event = SolsaTec.DAO.EventDAO.Event;

namespace Downstream
{
    /// <summary>
    /// The 017 event collector's grouping unit: the events of one sandbox by one editor on one
    /// machine, merged into downstream events. The merging is the one of 016's
    /// <see cref="App.Resources.EventCoordinator"/> (events kept sorted by id, each handed to a
    /// handler for its operation type, directory deletes batched), which this class wraps.
    /// </summary>
    internal class EventCursor
    {
        /// <summary>Sandbox, editor account and source machine: events of one key are grouped together.</summary>
        internal struct CursorKey : IEquatable<CursorKey>
        {
            public readonly long SandboxId;
            public readonly string EditorAccount;
            public readonly string MachineName;

            public CursorKey(long sandboxId, string editorAccount, string machineName)
            {
                SandboxId = sandboxId;
                EditorAccount = editorAccount;
                MachineName = machineName;
            }

            public bool Equals(CursorKey other)
            {
                return SandboxId == other.SandboxId
                    && string.Equals(EditorAccount, other.EditorAccount, StringComparison.Ordinal)
                    && string.Equals(MachineName, other.MachineName, StringComparison.Ordinal);
            }

            public override bool Equals(object obj) => obj is CursorKey other && Equals(other);

            public override int GetHashCode()
            {
                unchecked
                {
                    int h = SandboxId.GetHashCode();
                    h = h * 31 + (EditorAccount?.GetHashCode() ?? 0);
                    h = h * 31 + (MachineName?.GetHashCode() ?? 0);
                    return h;
                }
            }

            public override string ToString() => SandboxId + "/" + EditorAccount + "@" + MachineName;
        }

        private readonly App.Resources.EventCoordinator coordinator;

        public EventCursor(CursorKey key, NSSandbox sandbox)
        {
            Key = key;
            coordinator = new App.Resources.EventCoordinator(
                new App.Resources.EventCoordinator.ResourceKey(key.SandboxId, key.EditorAccount ?? "", key.MachineName ?? ""), sandbox);
        }

        public CursorKey Key { get; }

        /// <summary>Adds an event in id order (a repeated id fails the coordinator's precondition).</summary>
        public void Add(Event evt) => coordinator.InsertEventSorted(evt);

        /// <summary>Merges the events added since the last <see cref="Reset"/>.</summary>
        public void Process() => coordinator.ProcessPendingEvents();

        /// <summary>Whether merged events wait to be exported (also flushes the current handler).</summary>
        public bool HasPending() => coordinator.HasDownstreamEvents();

        /// <summary>The merged events; call <see cref="HasPending"/> or <see cref="Process"/> first.</summary>
        public List<DownstreamEvent> Export()
        {
            HasPending();
            return new List<DownstreamEvent>(coordinator.GetDownstreamEvents());
        }

        public void Reset()
        {
            coordinator.Reset();
        }
    }
}
