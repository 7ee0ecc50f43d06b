/*
 * Fills a cloud placeholder file with its data when a fetch request arrives. It reads the
 * placeholder metadata from the file, and if that data is corrupted it restores it from the
 * database record for the same sandbox path. It then turns the placeholder into a download
 * command, requests the object's bytes through ApiEndpoints and streams them into the file while
 * reporting progress. If no placeholder can be obtained, the fetch is acknowledged as failed
 * through the base class and the file is deleted. Cancellation ends the transfer with only a log
 * entry.
 */
using System;
using Renlenia.StorageProvider;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Exceptions;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Downstream;

namespace SolsaTec.Placeholder.DataProviders {
  public class CloudFileDataProvider : FileDataProviderBase {
    private static readonly ILog log = LogManager.GetLogger(typeof(CloudFileDataProvider));

    /// <summary>
    /// connectionKey and transferKey are only passed through to DataTransferService and
    /// AckFetchDataFailed. requiredFileOffset sets where the range and the copy start.
    /// requiredLength is only sent with the failure acknowledgement.
    /// </summary>
    public static void HydrateFileData(NSSandboxContext sndCtx,
                                      string filePath,
                                      byte[] fileIdentity,
                                      long connectionKey,
                                      long transferKey,
                                      long requiredFileOffset,
                                      long requiredLength,
                                      CancellationToken token) {
      EvroTorPlaceholder nsPlaceholder;
      try {
        // A corrupted placeholder is not fatal here. The catch rebuilds it from the database,
        // using the path made relative to this sandbox, and that restore may return null.
        nsPlaceholder = EvroTorPlaceholder.Read(filePath);
      } catch (PlaceholderDataCorruptedException) {
        log.Warn("Cannot read placeholder from " + filePath + ", try restoring from DB");
        nsPlaceholder = RewriteToPlaceholderTask.RestorePlaceholderData(RenleniaPath.FromAbsolutePath(sndCtx.Name, filePath));
      }

      // A missing placeholder is first acknowledged to the fetch with a fixed failure status, and
      // only then is the file deleted. Deletion errors are not raised, because the quiet delete is
      // used.
      if (nsPlaceholder == null) {
        log.Warn("Cannot restore placeholder from " + filePath);
        AckFetchDataFailed(connectionKey,
                          transferKey,
                          requiredFileOffset,
                          requiredLength, 
                          token,
                          unchecked((int)0xC000CF02));
        log.Warn("Removing corrupted placeholder of " + filePath + " which cannot be restored");
        IOUtils.DeleteFileQuietly(filePath);
        return;
      }

      try {
        var objCmd = nsPlaceholder.ToCommand(sndCtx.Name);
        // requiredData is the object's full size taken from the command, not requiredLength. It
        // serves as both the range bound and the copy length below.
        var requiredData = objCmd.Size;

        // An offset equal to the size passes this check: with size 100, offset 100 continues and
        // offset 101 takes this branch. This branch restarts hydration and returns without sending
        // any failure acknowledgement.
        if (requiredFileOffset > requiredData) {
          log.Warn($"Data required cannot be empty: {requiredLength}, offset: {requiredFileOffset}, actual file size: {requiredData}");
          // 目前临时方案中，为了完成对临时文件进行任何修改后进行目录更新的操作，这里不做修正处理，尝试跳过，期待之后的 fetch 能够搞定这里的问题
          DataTransferService.RestartHydration(filePath, connectionKey, transferKey);
          return;
        }

        // Progress is reset once per fetch, after the offset check and before any bytes are
        // requested.
        DataTransferService.ResetTransferProgress(filePath);

        // useStreamingDownload is passed by ref, so GetObject may change it.
        var useStreamingDownload = false;
        var getRangeParams = new GetRange(requiredFileOffset, requiredData);
        // The nested using blocks dispose the seekable wrapper first and the underlying source
        // stream second, even if the copy throws.
        using (var fileSource = ApiEndpoints.GetObject(objCmd.RenleniaPath,
                                                       0,
                                                       objCmd.Version,
                                                       ref useStreamingDownload,
                                                       getRangeParams,
                                                       true))
        using (var fileInput = ApiEndpoints.MakeSeekableStream(fileSource)) {
          // Bytes are written into the file starting at requiredFileOffset, and the cancellation
          // token can stop the copy midway.
          DataTransferService.CopyStreamWithProgress(fileInput,
                                                    requiredFileOffset, 
                                                    requiredData,
                                                    filePath,
                                                    connectionKey,
                                                    transferKey,
                                                    token);
        }
        // The transfer is recorded only after the copy finishes without an exception. Cancellation
        // skips it, and any other exception propagates to the caller because only
        // OperationCanceledException is caught.
        UserSession.GetCurrent().FileTransferHistory.RecordFileTransferEvent(objCmd.Size, false, requiredData);
      } catch (OperationCanceledException) {
        log.Info("Data transfer is cancelled by user for file: " + filePath);
      }
    }
  }
}
