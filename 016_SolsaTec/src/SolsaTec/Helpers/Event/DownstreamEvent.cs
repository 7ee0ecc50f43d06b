/*
 * Turns one ServerAppCommand into an event record holding the operation type, path, time, event
 * ID, extended attributes and a display name for who made the change. Count, DirCount, FileCount
 * and Size start out describing this single object. DestPath is not set by the constructor.
 */
using System;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.Common;

using SolsaTec.Properties;
namespace SolsaTec.Event
{
    public class DownstreamEvent
    {
        public RenleniaPath SrcPath;

        public RenleniaPath DestPath;

        public string Editor;

        public Int64 Timestamp;

        public OperationType Type;

        public bool IsDir;

        public int Count;

        public Int64 Size;

        public Int64 DirCount;

        public Int64 FileCount;

        public Int64 EventId;

        /// <summary>The object's extended attributes from the server command (virus flag, times).</summary>
        public Renlenia.Common.ExAttribute ExAttr;

        public DownstreamEvent(ServerAppCommand cmd)
        {
            Type = cmd.OpType;
            SrcPath = cmd.RenleniaPath;
            Timestamp = cmd.Timestamp;
            Editor = getEditorText(cmd);
            IsDir = cmd.ObjectType == ObjectType.DIRECTORY;
            Count = 1;

            // A directory event counts as one directory and has size 0. A file
            // event counts as one file with its own size.
            if (IsDir)
            {
                DirCount = 1;
                Size = 0;
            }
            else
            {
                FileCount = 1;
                Size = cmd.Size;
            }
            EventId = cmd.EventID;
            ExAttr = cmd.ExAttr;
        }

        /// <summary>
        /// For a Lock command that has AuxInfo, the names come from AuxInfo; otherwise they come
        /// from the editor fields. The current user's own account yields Resources.MYSELF;
        /// otherwise the nickname is preferred over the account name, and with neither the result
        /// is Resources.UNKNOWN. E.g. another user with account "u1" and an empty nickname is shown
        /// as "u1".
        /// </summary>
        private static String getEditorText(ServerAppCommand cmd)
        {
            String userName, nickName;

            if (cmd.OpType == OperationType.Lock && cmd.AuxInfo != null)
            {
                userName = cmd.AuxInfo.userName;
                nickName = cmd.AuxInfo.nickName;
            }
            else
            {
                userName = cmd.EditorAccount;
                nickName = cmd.EditorNickName;
            }

            if (RuntimeContext.GetContext().UserName.Equals(userName))
            {
                return Resources.MYSELF;
            }
            else if (!String.IsNullOrEmpty(nickName))
            {
                return nickName;
            }
            else if (!String.IsNullOrEmpty(userName))
            {
                return userName;
            }
            else
            {
                return Resources.UNKNOWN;
            }
        }

        public override string ToString()
        {
            // EventId and ExAttr are not part of the text.
            return String.Format("DownstreamEvent: [SrcPath={0}, DestPath={1}, Editor={2}, Timestamp={3}, Type={4}, IsDir={5}, Count={6}, Size={7}, DirCount={8}, FileCount={9}]",
                SrcPath, DestPath, Editor, Timestamp, Type, IsDir, Count, Size, DirCount, FileCount);
        }

    }


}
