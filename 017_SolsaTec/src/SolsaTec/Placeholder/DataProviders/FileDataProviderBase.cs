/*
 * Base for the data providers, holding the shared helper that reports a failed fetch by passing a
 * null buffer and a non-success status to DataTransferService.
 */
using System;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.Placeholder.DataProviders {
  public abstract class FileDataProviderBase {
    private static readonly ILog log = LogManager.GetLogger(typeof(FileDataProviderBase));

    protected FileDataProviderBase() {

    }

    /// <summary>
    /// status defaults to a fixed failure code, and the precondition rejects STATUS_SUCCESS so a
    /// failure can never be reported as success. Exceptions from TransferData are logged and
    /// swallowed, so callers can use this inside their own catch blocks without a second throw.
    /// </summary>
    public static void AckFetchDataFailed(long connectionKey,
                                         long transferKey, 
                                         long requiredFileOffset,
                                         long requiredLength,
                                         CancellationToken token,
                                         int status = unchecked((int)0xC000CF12)) {
      Preconditions.CheckArgument(status != NTSTATUS.STATUS_SUCCESS);
      try {
        DataTransferService.TransferData(connectionKey,
                                        transferKey,
                                        null,
                                        requiredFileOffset,
                                        requiredLength,
                                        status,
                                        token);
      } catch (Exception e) {
        log.Warn("Problem on fetch data failing", e);
      }
    }
  }
}
