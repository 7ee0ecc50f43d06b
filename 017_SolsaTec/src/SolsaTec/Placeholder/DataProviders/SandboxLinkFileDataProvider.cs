/*
 * Fills a shortcut file inside a sandbox from the ADS stream stored on that file. The file
 * identity carries a sandbox ID in its first eight bytes. If no registered sandbox has that ID,
 * the fetch fails with STATUS_CLOUD_FILE_NOT_SUPPORTED. Otherwise the whole stream is copied into
 * the file, from offset 0 to its full length, whatever range was requested. Cancellation is only
 * logged, and any other exception acknowledges the fetch as failed with the default status.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common;
using Renlenia.StorageProvider;
using SolsaTec.Context;
using SyvoNor.Utils;
using Downstream;

namespace SolsaTec.Placeholder.DataProviders {
  public class SandboxLinkFileDataProvider : FileDataProviderBase {
    private static readonly ILog log = LogManager.GetLogger(typeof(SandboxLinkFileDataProvider));

    public static void HydrateSandboxLinkFileData(string filePath,
                                                  byte[] fileIdentity,
                                                  long connectionKey,
                                                  long transferKey,
                                                  long requiredFileOffset,
                                                  long requiredLength,
                                                  CancellationToken token) {
      try {
        // An empty identity throws here and ends in the general catch, which sends the failure
        // acknowledgement. An identity of one to seven bytes makes ToInt64 throw and takes the
        // same path.
        Preconditions.CheckState(fileIdentity.Length != 0, "Identity is required in {0}", filePath);
        var sandboxId = BitConverter.ToInt64(fileIdentity, 0);
        if (SandboxRegistry.Instance.GetContextByID(sandboxId) == null) {
          // 说明这个快捷方式是启用 CF_CREATE_FLAG_VERIFY_IN_SYNC_ROOT 标志之前创建的
          // 忍痛放弃
          log.Warn("Cannot get SandboxContext by fileIdentity of " + filePath);
          AckFetchDataFailed(connectionKey,
                            transferKey,
                            requiredFileOffset,
                            requiredLength,
                            token,
                            NTSTATUS.STATUS_CLOUD_FILE_NOT_SUPPORTED);
          return;
        }

        // A file without the ADS stream fails this state check. The catch below then acknowledges
        // the fetch as failed.
        Preconditions.CheckState(MirrorLinkManager.HasAdsStream(filePath), "File is not a valid lnk file: " + filePath);
        using (var fileInput = MirrorLinkManager.OpenAdsStream(filePath)) {
          // The copy length is the stream's own length, so requiredFileOffset and requiredLength
          // only affect the failure acknowledgements.
          DataTransferService.CopyStreamWithProgress(fileInput, 
                                                    0,
                                                    fileInput.Length,
                                                    filePath,
                                                    connectionKey,
                                                    transferKey,
                                                    token);
        }
      } catch (OperationCanceledException) {
        log.Info("Data transfer is cancelled by user for file: " + filePath);
      } catch (Exception e) {
        log.Warn("Problem hydrating sandbox inner link file: " + filePath, e);
        AckFetchDataFailed(connectionKey,
                          transferKey,
                          requiredFileOffset,
                          requiredLength,
                          token);
      }
    }
  }
}
