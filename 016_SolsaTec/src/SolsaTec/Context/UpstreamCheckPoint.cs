/*
 * Persists and restores how far the upstream change journal has been consumed, along with the
 * commands still queued at that point. A checkpoint is either a capture-all one, with valid
 * journal info and a command list, or the empty default. SaveToDb turns the checkpoint into a Bean
 * of plain fields, with each command as a CommandBean, and stores it as JSON under the
 * "upstreamCheckPoint" key of the context's config table. ReadFromDB reads that key back and
 * rebuilds the commands through the same beans. The context remembers the last saved journal info,
 * so repeated saves with unchanged info are skipped.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.Shared.DAO;
using SyvoNor.RenleniaService;
using SyvoNor.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;

namespace SolsaTec.Context
{
    /// <summary>
    /// 上游同步信息的断点记录类，用于记录消费到上游日志的哪里了
    /// </summary>
    public class UpstreamCheckPoint
    {
        /// <summary>
        /// Journal id and latest USN that the Bean stores; this must be valid whenever captureAll
        /// is true.
        /// </summary>
        private readonly ImmutableNTFSJournalInfo journalInfo;
        /// <summary>
        /// True only for checkpoints built from a real queue and journal position; false for the
        /// empty default, which SaveToDb refuses to write.
        /// </summary>
        private readonly bool captureAll;
        private readonly List<UpstreamCommand> commandsInQueue;
        /// <summary>
        /// Empty checkpoint used when nothing is stored; its journal info need not be valid because
        /// captureAll is false.
        /// </summary>
        public UpstreamCheckPoint() : this(false, new List<UpstreamCommand>(), new ImmutableNTFSJournalInfo())
        { }

        public UpstreamCheckPoint(List<UpstreamCommand> commandsInQueue, ImmutableNTFSJournalInfo journalInfo) : this(true, commandsInQueue, journalInfo)
        { }

        /// <summary>
        /// Both public constructors go through here; it rejects null arguments and allows invalid
        /// journal info only when captureAll is false.
        /// </summary>
        private UpstreamCheckPoint(bool captureAll, List<UpstreamCommand> commandsInQueue, ImmutableNTFSJournalInfo journalInfo)
        {
            List<UpstreamCommand> nc = Preconditions.CheckNotNull(commandsInQueue);
            Preconditions.CheckNotNull(journalInfo);
            Preconditions.CheckArgument(journalInfo.IsValid || !captureAll);

            this.captureAll = captureAll;
            // The list is kept by reference, not copied, so later changes made by the caller show
            // through CommandsInQueue.
            this.commandsInQueue = commandsInQueue;
            this.journalInfo = journalInfo;
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(UpstreamCheckPoint));

        public ImmutableNTFSJournalInfo JournalInfo
        {
            get
            {
                return this.journalInfo;
            }
        }

        public bool IsCaptureAll
        {
            get
            {
                return captureAll;
            }
        }

        public ReadOnlyCollection<UpstreamCommand> CommandsInQueue
        {
            get
            {
                // Read-only wrapper over the live list: callers can't add or remove entries but
                // still see the list as it currently stands.
                return this.commandsInQueue.AsReadOnly();
            }
        }

        private string ToJson()
        {
            return JsonUtils.SerializeObject(Bean.FromUpstreamCheckPoint(this));
        }

        public void SaveToDb(NSSandboxContext context)
        {
            Preconditions.CheckState(captureAll, "Only UpstreamDispatcher can call this method.");
            // The write is skipped when the journal info matches what the context recorded at the
            // last save, so a change to the queue alone, with the same journal info, does not
            // cause a write.
            if (journalInfo.Equals(context.SavedUpstreamJournalInfo))
            {
                return;
            }
            logger.DebugFormat("Write checkpoint into database: sandbox = {0}, checkpoint upstreamJournalInfo = {1}",
                context.Name, journalInfo);
            String json = this.ToJson();
            PropertyDAO.Save<String>(RenleniaDb.Instance, context.ConfigTableName, "upstreamCheckPoint", json);
            // This is set only after the database write returns, so a write that throws leaves the
            // old value and the next call tries again.
            context.SavedUpstreamJournalInfo = this.JournalInfo;
        }

        public static void DeleteFromDB(NSSandboxContext context)
        {
            PropertyDAO.Delete(RenleniaDb.Instance, context.ConfigTableName, "upstreamCheckPoint");
        }

        public static UpstreamCheckPoint ReadFromDB(NSSandboxContext context)
        {
            // A missing key yields the empty default string, which is handled the same way as an
            // empty stored value.
            String json = PropertyDAO.GetString(RenleniaDb.Instance, context.ConfigTableName, "upstreamCheckPoint", String.Empty);
            if (String.IsNullOrEmpty(json))
            {
                // Nothing is stored, so the non-capturing default checkpoint is returned.
                return new UpstreamCheckPoint();
            }
            Bean bean = JsonUtils.DeserializeObject<Bean>(json);
            // SaveToDb writes only capture-all checkpoints, so any stored value whose flag is
            // false is rejected here.
            Preconditions.CheckState(bean.captureAll);
            return bean.ToUpstreamCheckPoint(context.Name);
        }

        /// <summary>
        /// Persisted form of one queued command: the path as a string, a numeric type id, and any
        /// extra fields the command supplies.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        internal class CommandBean
        {
            public String nsPath;
            public int typeId;
            public Dictionary<String, String> opaqueFields;
            public CommandBean() { }

            /// <summary>
            /// These ids are written to the database, so changing this mapping or IdToType would
            /// make stored checkpoints decode to the wrong command types. The two switches must
            /// stay inverse, for example RevertMove to 4 and 4 back to RevertMove.
            /// </summary>
            private static int TypeToId(UpstreamCommandType type)
            {
                switch (type)
                {
                    case UpstreamCommandType.Scan:
                        return 0;
                    case UpstreamCommandType.FileChange:
                        return 1;
                    case UpstreamCommandType.FolderChange:
                        return 2;
                    case UpstreamCommandType.Unbind:
                        return 3;
                    case UpstreamCommandType.RevertMove:
                        return 4;
                    default:
                        throw new ApplicationException("unknown event type:" + type);
                }
            }

            private static UpstreamCommandType IdToType(int id)
            {
                switch (id)
                {
                    case 0:
                        return UpstreamCommandType.Scan;
                    case 1:
                        return UpstreamCommandType.FileChange;
                    case 2:
                        return UpstreamCommandType.FolderChange;
                    case 3:
                        return UpstreamCommandType.Unbind;
                    case 4:
                        return UpstreamCommandType.RevertMove;
                    default:
                        throw new ApplicationException("unknown event id:" + id);
                }
            }

            public static CommandBean FromUpstreamCommand(UpstreamCommand cmd)
            {
                return new CommandBean
                {
                    nsPath = cmd.RenleniaPath.ToRenleniaPath(),
                    typeId = TypeToId(cmd.Type),
                    opaqueFields = cmd.GetSerializableOpaqueFields()
                };
            }

            /// <summary>
            /// Every restored command goes to the execution queue tail, whatever its destination
            /// was when saved. Only RevertMove reads opaqueFields back. Scan commands come back
            /// through the two-argument constructor, and unbind commands through the path-only
            /// constructor, so their whole-sandbox flag is false.
            /// </summary>
            public UpstreamCommand ToUpstreamCommand(NSSandbox sandbox)
            {
                RenleniaPath path = RenleniaPath.FromRenleniaPath(sandbox, this.nsPath);
                UpstreamCommandType type = IdToType(this.typeId);
                UpstreamCommandDestination dest = UpstreamCommandDestination.ExecutionQueueTail;
                switch (type)
                {
                    case UpstreamCommandType.Scan:
                        return new UpstreamScanCommand(path, dest);
                    case UpstreamCommandType.FileChange:
                        return new UpstreamFileChangeCommand(path, dest);
                    case UpstreamCommandType.FolderChange:
                        return new UpstreamFolderChangeCommand(path, dest);
                    case UpstreamCommandType.Unbind:
                        return new UpstreamUnbindCommand(path, dest);
                    case UpstreamCommandType.RevertMove:
                        return new UpstreamRevertMoveCommand(path, dest, this.opaqueFields);
                    default:
                        throw new ArgumentOutOfRangeException("unknown command type: " + type);
                }
            }
        }

        // describe the full commit queue
        [JsonObject(MemberSerialization.OptOut)]
        internal class Bean
        {
            public bool captureAll;
            public List<CommandBean> commandsInQueue;
            public Int64 journalId;
            public Int64 latestUSN;
            public Bean() { }

            /// <summary>
            /// Flattens the journal info into its id and USN, and converts the queued commands in
            /// list order.
            /// </summary>
            public static Bean FromUpstreamCheckPoint(UpstreamCheckPoint o)
            {
                return new Bean
                {
                    captureAll = o.captureAll,
                    commandsInQueue = o.commandsInQueue.ConvertAll(CommandBean.FromUpstreamCommand),
                    journalId = o.JournalInfo.JournalID,
                    latestUSN = o.JournalInfo.LatestUSN
                };
            }

            /// <summary>
            /// A false flag yields the default checkpoint regardless of the other fields. Otherwise
            /// the command list must be present, and the journal info is rebuilt from the stored id
            /// and USN.
            /// </summary>
            public UpstreamCheckPoint ToUpstreamCheckPoint(NSSandbox sandbox)
            {
                if (!captureAll)
                {
                    return new UpstreamCheckPoint();
                }
                List<CommandBean> cs = Preconditions.CheckNotNull(commandsInQueue);
                return new UpstreamCheckPoint(commandsInQueue.ConvertAll(o => o.ToUpstreamCommand(sandbox)),
                    new ImmutableNTFSJournalInfo(journalId, latestUSN));
            }
        }
    }
}
