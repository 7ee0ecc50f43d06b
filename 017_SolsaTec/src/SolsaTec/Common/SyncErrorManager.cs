/*
 * Tracks per-file sync errors in a dictionary keyed by file path, mirrored in the SyncErrorsDAO
 * store. The single instance loads the stored errors once at construction and prunes stale ones.
 * Every later add or remove updates the dictionary and the store together under syncRoot, and
 * GetAllSyncErrors prunes again before returning.
 */
using Downstream;
using SolsaTec.DAO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Common
{
  public sealed class SyncErrorManager
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SyncErrorManager));

    private readonly Dictionary<string/*FilePath*/, SyncErrorInfo> _snycErrorMap;
    private readonly object syncRoot = new object();
    private static readonly SyncErrorManager instance = new SyncErrorManager();

    public static SyncErrorManager Instance
    {
      get
      {
        return instance;
      }
    }

    private SyncErrorManager()
    {
      _snycErrorMap = InitSyncErrorMap();
    }

    /// <summary>
    /// Deletes stored entries whose path lies under no user root and local-file errors whose file
    /// no longer exists. It keeps the first of any duplicate paths. If a check throws, the entry is
    /// logged and still added.
    /// </summary>
    private Dictionary<string/*FilePath*/, SyncErrorInfo> InitSyncErrorMap()
    {
      var syncErrorInfos = SyncErrorsDAO.GetAllErrors();
      Dictionary<string, SyncErrorInfo> syncErrorMap = new Dictionary<string, SyncErrorInfo>();
      foreach (SyncErrorInfo errorInfo in syncErrorInfos.Values)
      {
        string filePath = errorInfo.FilePath;
        try
        {
          // Remove from db if filePath is not under any valid user data root.
          if (Downstream.SandboxRegistry.SandboxRegistry.GetUserPathFromPath(filePath) == null)
          {
            SyncErrorsDAO.Remove(filePath);
            continue;
          }
          if (errorInfo.SyncErrorType == SyncErrorType.LocalFile &&
              !errorInfo.IsExists)
          {
            SyncErrorsDAO.Remove(filePath); // File not exists anymore
            continue;
          }
          if (syncErrorMap.ContainsKey(filePath))
          {
            // Remove duplicated items
            continue; // Handle broken db entry
          }
        }
        catch (Exception ex)
        {
          Log.Warn(
              StringPool.GetString(220039) + filePath, ex);
        }
        syncErrorMap.Add(filePath, errorInfo);
      }
      return syncErrorMap;
    }

    /// <summary>
    /// The first record for a path wins, and later calls for the same path do not update its reason
    /// or type.
    /// </summary>
    public void RecordSyncError(string filePath, SyncErrorReason reason, SyncErrorType type)
    {
      lock (syncRoot)
      {
        if (_snycErrorMap.ContainsKey(filePath))
        { // Ignore if error is already recorded.
          return;
        }
        SyncErrorInfo errorInfo = new SyncErrorInfo(filePath, reason, type);
        _snycErrorMap.Add(filePath, errorInfo);
        SyncErrorsDAO.Add(errorInfo);
      }
    }

    /// <summary>
    /// Converts to an absolute path so that the key matches entries recorded through the string
    /// overload.
    /// </summary>
    public void RecordSyncError(RenleniaPath nsPath, SyncErrorReason reason, SyncErrorType type)
    {
      string absPath = nsPath.ToAbsolutePath();
      RecordSyncError(absPath, reason, type);
    }

    public bool TryRemove(string filePath)
    {
      lock (syncRoot)
      {
        if (_snycErrorMap.Remove(filePath))
        {
          SyncErrorsDAO.Remove(filePath);
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Iterates over a snapshot array so that removing entries does not break enumeration. Because
    /// &amp;&amp; binds tighter than ||, an entry is removed when it is a local-file error whose
    /// file is missing, or when its reason is hidden file or temp file.
    /// </summary>
    private void CleanInvalidItems()
    {
      lock (syncRoot)
      {
        SyncErrorInfo[] syncErrorInfoList = _snycErrorMap.Values.ToArray();
        foreach (SyncErrorInfo errorInfo in syncErrorInfoList)
        {
          string filePath = errorInfo.FilePath;
          try
          {
            if (errorInfo.SyncErrorType == SyncErrorType.LocalFile &&
              !errorInfo.IsExists ||
              errorInfo.SyncErrorReason == SyncErrorReason.HiddenFile ||
              errorInfo.SyncErrorReason == SyncErrorReason.TempFile)
            {
              _ = _snycErrorMap.Remove(filePath);
              SyncErrorsDAO.Remove(filePath);
            }
          }
          catch (Exception ex)
          {
            Log.Warn(
                StringPool.GetString(220039) + filePath, ex);
          }
        }
      }
    }

    /// <summary>
    /// Prunes stale entries before copying the values, so the caller gets a separate list.
    /// </summary>
    public List<SyncErrorInfo> GetAllSyncErrors()
    {
      lock (syncRoot)
      {
        CleanInvalidItems();
        return _snycErrorMap.Values.ToList();
      }
    }

    /// <summary>
    /// Uses an exact key lookup without pruning, so a stale entry can still report an error here
    /// until GetAllSyncErrors runs.
    /// </summary>
    public bool IsSyncError(string absPath, out string errorReason)
    {
      lock (syncRoot)
      {
        if (_snycErrorMap.TryGetValue(absPath, out SyncErrorInfo errorInfo))
        {
          errorReason = errorInfo.ErrorReason;
          return true;
        }
        errorReason = string.Empty;
        return false;
      }
    }

    public bool HasSyncError
    {
      get
      {
        lock (syncRoot)
        {
          return _snycErrorMap.Any();
        }
      }
    }

    public int ErrorCount
    {
      get
      {
        lock (syncRoot)
        {
          return _snycErrorMap.Count();
        }
      }
    }
  }
}
