/*
 * Restores PST files from remote chunk storage. RestoreSample downloads a JSON manifest through
 * GetPstMetadatas, then, for each entry, builds a target folder under a fixed root and calls
 * Restore. Restore refuses to run while an Outlook process exists, downloads each chunk at its
 * recorded version into the PST cache directory, joins the chunks in Order, checks the Base64 MD5
 * of the joined file against the manifest, and moves it to the target. The temporary manifest,
 * chunk and joined files are deleted in finally blocks, whether or not the steps succeed.
 */
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.OutlookAddIn;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;

namespace PstBackupTool {
  public class PstRestore {
    private static readonly ILog LOGGER = 
        LogManager.GetLogger(typeof(PstRestore));

    public static void RestoreSample() {
      PstMetadatas metadatas = null;
      try {
        metadatas = GetPstMetadatas();
      } catch (Exception e) {
        LOGGER.Error("Unable to get metadatas: " + e);
        throw;
      }

      String positoryPath = "D:\\git\\restore";
      foreach (var item in metadatas.Metadatas) {
        PstMetadata pstMetadata = item.Value;
        // Takes the third '/'-separated segment, so a RenleniaDir with fewer than three segments
        // throws IndexOutOfRangeException.
        string shareDir = pstMetadata.RenleniaDir.Split('/')[2];
        // Rejects a segment such as .. that would resolve outside the restore root.
        shareDir = combineWithinDir (positoryPath, shareDir);
        if (!Directory.Exists(shareDir)) {
          Directory.CreateDirectory(shareDir);
        }
        string targetLocalPath = Path.Combine (shareDir, Path.GetFileName (pstMetadata.FilePath));
        Restore(pstMetadata,targetLocalPath);
      }
    }

    public static PstMetadatas GetPstMetadatas() {
      string remoteManifestPath = null;
      try {
        remoteManifestPath = downloadRemoteNSManifestPstRestore();
        return JsonConvert.DeserializeObject<PstMetadatas>(File.ReadAllText(remoteManifestPath));
      } finally {
        // The local manifest copy is removed even when reading or parsing it throws.
        deleteFileIfExist(remoteManifestPath);
      }
    }

    private static string downloadRemoteNSManifestPstRestore() {
      RenleniaPath remoteManifestNsPath = RenleniaPath.FromObjectNotSynced(
          AttachmentUploadContext.Instance.OutlookSandboxId, Path.GetTempPath(), Config.NS_MANIF_PATH);

      string localManifestPath = Config.PSTRESTORE_MANIF_PATH;

      new ContentDownloader().DownloadToFile(remoteManifestNsPath, localManifestPath);
      return localManifestPath;
    }

    /// <summary>
    /// Chunks are joined in ascending Order, and each is fetched at
    /// the version recorded for its Order.
    /// </summary>
    public static void Restore(PstMetadata pstMetadata, string targetLocalPath) {
      if (isOutlookRunning()) {
        throw new StringLookupException("Can not perform restore option while Outlook is running.");
      }

      List<string> chunkCachePathList = new List<string>();
      string pstCachePath = Path.Combine(Config.PST_CACHE_PATH, Path.GetFileName(pstMetadata.FilePath));

      try {
        Dictionary<int, long> chunkVersions = pstMetadata.ChunksVersions;
        // Chunks are downloaded in ascending Order, so the cache path list is already in join
        // order.
        foreach (PstChunkMetaData chunkMetaData in pstMetadata.Chunks.Values.OrderBy(c => c.Order)) {
          long version = 0;
          long fileSize = chunkMetaData.FileSize;
          try {
            // If ChunksVersions has no entry for this Order, the indexer throws
            // KeyNotFoundException, which is logged and rethrown, so the whole restore stops.
            version = chunkVersions[chunkMetaData.Order];
          } catch {
            LOGGER.Error("Unable to get version");
            throw;
          }
          string chunkPath = pstMetadata.RenleniaDir + "/" + chunkMetaData.ChunkFileName;
          string chunkNSCachePath = combineWithinDir(Config.PST_CACHE_PATH, chunkMetaData.ChunkFileName);

          RenleniaPath chunkNSPath = RenleniaPath.FromObjectNotSynced(
                  AttachmentUploadContext.Instance.OutlookSandboxId, Path.GetTempPath(), chunkPath);

          new ContentDownloader().DownloadRangeToFile(chunkNSPath, chunkNSCachePath, version, fileSize);
          chunkCachePathList.Add(chunkNSCachePath);
        }

        concatChunkFiles(chunkCachePathList, pstCachePath);

        // Both sides are Base64 forms of the MD5 digest, and the compare is ordinal and
        // case-sensitive. On any difference the restore fails and the finally block deletes the
        // joined file.
        String calMd5 = computMd5(pstCachePath);
        if (!calMd5.Equals(pstMetadata.Md5Base64)) {
          throw new Exception("The md5 of the decrypted file does not match.");
        }

        moveFile(pstCachePath, targetLocalPath, true);
      } catch (Exception e) {
        LOGGER.Error(e);
        throw;
      } finally {
        // After a successful move, pstCachePath no longer exists, so deleting it is then a no-op.
        foreach (string path in chunkCachePathList) {
          deleteFileIfExist(path);
        }
        deleteFileIfExist(pstCachePath);
      }
    }

    /// <summary>
    /// Returns the combined path unchanged, but only if its full form lies under baseDir. The
    /// separator appended to the base keeps a sibling such as C:\cacheX from matching C:\cache. For
    /// example, the name ..\x under C:\cache resolves to C:\x, so it throws.
    /// </summary>
    private static string combineWithinDir(string baseDir, string name) {
      string combined = Path.Combine(baseDir, name);
      string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
          .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
          + System.IO.Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(combined);
      if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
        throw new InvalidOperationException("Path '" + name + "' is outside of '" + baseDir + "'.");
      }
      return combined;
    }

    private static bool isOutlookRunning() {
      return System.Diagnostics.Process.GetProcessesByName("Outlook").Length != 0;
    }
    private static void deleteFileIfExist(string path) {
      if (File.Exists(path))
        File.Delete(path);
    }

    private static string computMd5(string path) {
      using (System.IO.FileStream fs = File.OpenRead(path)) {
        byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(fs);
        return Convert.ToBase64String(hash);
      }
    }

    static void concatChunkFiles(List<string> chunkPaths, string outputPath) {
      using (System.IO.FileStream outStream = File.Create(outputPath)) {
        foreach (string filePath in chunkPaths) {
          using (System.IO.FileStream inputStream = File.OpenRead(filePath)) {
            CopyStream(inputStream, outStream);
          }
        }
      }
    }

    static void CopyStream(System.IO.Stream input, System.IO.Stream output) {
      byte[] buffer = new byte[32768]; // 32kb buffer
      int bytesRead;
      // A Read that returns 0 marks the end of the stream. Only bytesRead bytes are written, since
      // the last read may fill just part of the buffer.
      while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
        output.Write(buffer, 0, bytesRead);
      }
    }

    private static void moveFile(string fromLocalPath, string toLocalPath, bool overWrite) {
      // File.Move does not overwrite, so an existing destination is removed first when overWrite
      // is set.
      if (File.Exists(toLocalPath) && overWrite)
        File.Delete(toLocalPath);

      File.Move(fromLocalPath, toLocalPath);
    }
  }
}
