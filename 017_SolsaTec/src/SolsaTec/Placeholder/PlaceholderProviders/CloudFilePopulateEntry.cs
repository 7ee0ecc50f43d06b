/*
 * Immutable, serializable pairing of a database row ID with the download command for one object.
 * The constructor rejects a row ID of zero or less and a null command, so every instance carries
 * both values.
 */
using System;
using Renlenia.StorageProvider;
using Pri.LongPath;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using log4net;

namespace SolsaTec.Placeholder.PlaceholderProviders {
  [Serializable]
  public class CloudFilePopulateEntry {
    public long RowId { get; }
    public DownstreamObjectCommand ObjectCommand { get; }

    public CloudFilePopulateEntry(long rowId, DownstreamObjectCommand objectCommand) {
      Preconditions.CheckArgument(rowId > 0, "Invalid rowId: {0}", rowId);
      Preconditions.CheckArgument(objectCommand != null, "objectCommand is required");
      RowId = rowId;
      ObjectCommand = objectCommand;
    }
  }
}
