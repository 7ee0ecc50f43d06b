/*
 * Wraps a path used as a disposable scratch location. Any directory or file already at the path is
 * deleted on construction, the directory is optionally created, and the path is deleted again on
 * Dispose. Move relocates a subfolder, or the whole directory when given an empty relative path,
 * to a target. It first clears an existing target and creates the target's parent, and it reports
 * failure as false with a log entry rather than throwing.
 */
using log4net;
using SyvoNor.Utils;
using Pri.LongPath;
using System;

// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable HeuristicUnreachableCode
// ReSharper disable ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract

namespace SolsaTec.Wpf.Infrastructure;

public sealed class TempDirectory : IDisposable
{
    private readonly string _path;

    public TempDirectory(string tempDirectoryPath, bool createNew = true)
    {
        _path = tempDirectoryPath;
        TryCleanTempDir(Path);
        // With createNew false the path is left absent, so a caller can write a file there instead
        // of using it as a folder.
        if (createNew)
        {
            Directory.CreateDirectory(Path);
        }
    }

    private static readonly ILog Logger = LogManager.GetLogger(typeof(TempDirectory));

    public string Path => _path;

    public bool Move(string relativePath, string targetPath)
    {
        string folderToBeMoved = System.IO.Path.Combine(Path, relativePath);
        try
        {
            if (!Directory.Exists(folderToBeMoved))
            {
                Logger.Error("目录不存在：" + folderToBeMoved + "，操作已取消。");
                return false;
            }

            if (Directory.Exists(targetPath))
            {
                // An existing target is deleted first, so the moved folder replaces it.
                TryCleanTempDir(targetPath);
            }

            var targetPathDirectory = System.IO.Path.GetDirectoryName(targetPath);
            if (targetPathDirectory != null && !Directory.Exists(targetPathDirectory))
            {
                Directory.CreateDirectory(targetPathDirectory);
            }

            IOUtils.MoveDirectory(folderToBeMoved, targetPath);
            return true;
        }
        catch (System.Exception e)
        {
            Logger.Error("文件夹：" + folderToBeMoved + " 无法移动至 " + targetPath + "。", e);
            return false;
        }
    }

    private static void TryCleanTempDir(string tempDir)
    {
        // 检查是否存在残余的临时缓存文件夹，如果存在则删除
        if (Directory.Exists(tempDir))
        {
            IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(tempDir),
                "Cache delete attempt failed ({0}/{1})",
                "Failed to delete cache",
                58);
        }

        // 检查是否存在残余的临时文件，如果存在就删除
        if (File.Exists(tempDir))
        {
            IOUtils.DeleteFileQuietly(tempDir);
        }
    }

    public void Dispose()
    {
        TryCleanTempDir(Path);
    }

    public override string ToString()
    {
        return Path;
    }
}
