/*
 * Snapshot of the upstream command queue, paired with an NTFS change-journal position (journal ID
 * and latest USN) and saved as JSON. The public constructor builds a full capture, which needs
 * valid journal info. The parameterless one builds an empty placeholder whose IsValid is false.
 * ToJson flattens the snapshot into Bean and CommandBean objects, storing each command as a path
 * string, a numeric type ID and its opaque fields. FromJson reverses this against a sandbox,
 * rebuilding each command through its concrete constructor.
 */
using Downstream;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.Disk;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#nullable enable
namespace SolsaTec.Context
{
  public class UpstreamCheckPoint
  {
    private readonly ImmutableNTFSJournalInfo journalInfo;
    private readonly bool captureAll;
    private readonly ReadOnlyCollection<UpstreamCommand> commandsInQueue;

    public UpstreamCheckPoint()
      : this(false, new List<UpstreamCommand>(), new ImmutableNTFSJournalInfo())
    {
    }

    public UpstreamCheckPoint(
      List<UpstreamCommand> commandsInQueue,
      ImmutableNTFSJournalInfo journalInfo)
      : this(true, commandsInQueue, journalInfo)
    {
    }

    private UpstreamCheckPoint(
      bool captureAll,
      List<UpstreamCommand> commandsInQueue,
      ImmutableNTFSJournalInfo journalInfo)
    {
      SyvoNor.Utils.Preconditions.CheckNotNull(commandsInQueue);
      SyvoNor.Utils.Preconditions.CheckNotNull<ImmutableNTFSJournalInfo>(journalInfo);
      // Only a full capture needs a valid journal; the placeholder may carry default journal info.
      SyvoNor.Utils.Preconditions.CheckArgument(journalInfo.IsValid || !captureAll);
      this.captureAll = captureAll;
      // AsReadOnly wraps the caller's list rather than copying it, so later changes to that list
      // show through the checkpoint.
      this.commandsInQueue = commandsInQueue.AsReadOnly();
      this.journalInfo = journalInfo;
    }

    public ImmutableNTFSJournalInfo JournalInfo => this.journalInfo;

    private bool CaptureAll => this.captureAll;

    /// <summary>
    /// True only for a full capture with valid journal info. The placeholder, including the one
    /// FromJson returns for an empty string, is never valid.
    /// </summary>
    public bool IsValid => this.CaptureAll && this.JournalInfo.IsValid;

    public ReadOnlyCollection<UpstreamCommand> CommandsInQueue
    {
      get
      {
        return this.commandsInQueue;
      }
    }

    public string ToJson()
    {
      return JsonUtils.SerializeObject(UpstreamCheckPoint.Bean.FromUpstreamCheckPoint(this));
    }

    /// <summary>The checkpoint saved for the sandbox (the older restart code's call).</summary>
    public static UpstreamCheckPoint ReadFromDB(NSSandboxContext context)
    {
      return context.ReadUpstreamCheckPointFromDb();
    }

    /// <summary>Drops the sandbox's saved checkpoint (the older restart code's call).</summary>
    public static void DeleteFromDB(NSSandboxContext context)
    {
      context.DeleteSavedUpstreamCheckPoint();
    }

    public static UpstreamCheckPoint FromJson(string json, NSSandbox sandbox)
    {
      // A null or empty string means nothing was saved, so the invalid placeholder is returned.
      if (string.IsNullOrEmpty(json))
        return new UpstreamCheckPoint();
      UpstreamCheckPoint.Bean bean = JsonUtils.DeserializeObject<UpstreamCheckPoint.Bean>(json);
      // Stored JSON must describe a full capture.
      SyvoNor.Utils.Preconditions.CheckState(bean.captureAll, StringPool.GetString(198847));
      return bean.ToUpstreamCheckPoint(sandbox);
    }

    public override bool Equals(object? obj)
    {
      // Equality needs the same journal info and capture flag, and then the same commands in the
      // same order.
      if (!(obj is UpstreamCheckPoint upstreamCheckPoint) || !this.JournalInfo.Equals(upstreamCheckPoint.JournalInfo) || this.CaptureAll != upstreamCheckPoint.CaptureAll)
        return false;
      return this.CommandsInQueue.SequenceEqual<UpstreamCommand>(upstreamCheckPoint.CommandsInQueue);
    }

    public override int GetHashCode()
    {
      int hashCode = 1570465652;
      // Folds the same inputs as Equals in queue order, so equal checkpoints hash alike as long as
      // equal commands do.
      hashCode = hashCode * -1521134295 + this.JournalInfo.GetHashCode();
      hashCode = hashCode * -1521134295 + this.CaptureAll.GetHashCode();
      using (IEnumerator<UpstreamCommand> enumerator = this.CommandsInQueue.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          UpstreamCommand current = enumerator.Current;
          hashCode = hashCode * -1521134295 + current.GetHashCode();
        }
      }
      return hashCode;
    }

    public override string ToString()
    {
      return string.Format(StringPool.GetString(198894), this.CaptureAll, this.JournalInfo, this.CommandsInQueue.Count);
    }

    /// <summary>
    /// JSON form of one command. With OptOut every public field is written under its own name, so
    /// renaming a field changes the stored format.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    internal class CommandBean
    {
      public string nsPath;
      public int typeId;
      public Dictionary<string, object> opaqueFields;

      public CommandBean(string nsPath, int typeId, Dictionary<string, object> opaqueFields)
      {
        this.nsPath = nsPath;
        this.typeId = typeId;
        this.opaqueFields = opaqueFields;
      }

      /// <summary>
      /// These IDs are what gets stored. Changing a mapping would make saved checkpoints decode to
      /// a different command type. A type not listed here throws.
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
          case UpstreamCommandType.RevertDelete:
            return 5;
          default:
            throw new ApplicationException(StringPool.GetString(199054) + type.ToString());
        }
      }

      /// <summary>
      /// Inverse of TypeToId; any ID outside 0 to 5 throws.
      /// </summary>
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
          case 5:
            return UpstreamCommandType.RevertDelete;
          default:
            throw new ApplicationException(StringPool.GetString(199097) + id.ToString());
        }
      }

      public static UpstreamCheckPoint.CommandBean FromUpstreamCommand(
        UpstreamCommand cmd)
      {
        return new UpstreamCheckPoint.CommandBean(
          cmd.RenleniaPath.ToRenleniaPath(),
          UpstreamCheckPoint.CommandBean.TypeToId(cmd.Type),
          cmd.GetSerializableOpaqueFields());
      }

      public UpstreamCommand ToUpstreamCommand(NSSandbox sandbox)
      {
        RenleniaPath path = RenleniaPath.FromRenleniaPath(sandbox, this.nsPath);
        UpstreamCommandType idToType = UpstreamCheckPoint.CommandBean.IdToType(this.typeId);
        // Every restored command goes to the tail of the execution queue, whatever destination it
        // had when it was saved.
        UpstreamCommandDestination executionQueueTail = UpstreamCommandDestination.ExecutionQueueTail;
        switch (idToType)
        {
          case UpstreamCommandType.Scan:
            return new UpstreamScanCommand(path, executionQueueTail, this.opaqueFields);
          case UpstreamCommandType.FileChange:
            // File change, folder change and revert-delete commands are rebuilt from the path
            // alone; any opaque fields saved for them are not used.
            return new UpstreamFileChangeCommand(path, executionQueueTail);
          case UpstreamCommandType.FolderChange:
            return new UpstreamFolderChangeCommand(path, executionQueueTail);
          case UpstreamCommandType.Unbind:
            return new UpstreamUnbindCommand(path, executionQueueTail, this.opaqueFields);
          case UpstreamCommandType.RevertMove:
            return new UpstreamRevertMoveCommand(path, executionQueueTail, this.opaqueFields);
          case UpstreamCommandType.RevertDelete:
            return new UpstreamRevertDeleteCommand(path, executionQueueTail);
          default:
            throw new ArgumentOutOfRangeException(StringPool.GetString(199120) + idToType.ToString());
        }
      }
    }

    /// <summary>
    /// Top-level JSON shape: the capture flag, the command beans, and the journal info split into
    /// its ID and latest USN. The field names are the property names.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    internal class Bean
    {
      public bool captureAll;
      public List<UpstreamCheckPoint.CommandBean> commandsInQueue;
      public long journalId;
      public long latestUSN;

      public Bean(
        bool captureAll,
        List<UpstreamCheckPoint.CommandBean> commandsInQueue,
        long journalId,
        long latestUsn)
      {
        this.captureAll = captureAll;
        this.commandsInQueue = commandsInQueue;
        this.journalId = journalId;
        this.latestUSN = latestUsn;
      }

      public static UpstreamCheckPoint.Bean FromUpstreamCheckPoint(
        UpstreamCheckPoint o)
      {
        bool captureAll = o.CaptureAll;
        // Converted in queue order, so the JSON list keeps the checkpoint's order.
        List<UpstreamCommand> list = o.CommandsInQueue.ToList<UpstreamCommand>();
        List<UpstreamCheckPoint.CommandBean> commandsInQueue = list.ConvertAll<UpstreamCheckPoint.CommandBean>(UpstreamCheckPoint.CommandBean.FromUpstreamCommand);
        return new UpstreamCheckPoint.Bean(captureAll, commandsInQueue, o.JournalInfo.JournalID, o.JournalInfo.LatestUSN);
      }

      public UpstreamCheckPoint ToUpstreamCheckPoint(NSSandbox sandbox)
      {
        // A bean without captureAll becomes the placeholder; its commands and journal fields are
        // not read.
        if (!this.captureAll)
          return new UpstreamCheckPoint();
        SyvoNor.Utils.Preconditions.CheckNotNull(this.commandsInQueue);
        List<UpstreamCommand> list = this.commandsInQueue.ConvertAll<UpstreamCommand>(o => o.ToUpstreamCommand(sandbox));
        // Rebuilt from the two saved numbers. The public constructor below then requires that this
        // journal info be valid.
        ImmutableNTFSJournalInfo journalInfo = new ImmutableNTFSJournalInfo(this.journalId, this.latestUSN);
        return new UpstreamCheckPoint(list, journalInfo);
      }
    }
  }
}
