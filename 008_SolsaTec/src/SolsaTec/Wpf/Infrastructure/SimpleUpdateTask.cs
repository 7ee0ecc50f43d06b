/*
 * Downloads an update archive, unpacks it and installs it into a versioned directory, and finds or
 * prunes those directories. Installed versions live under _directoryPath as subdirectories named
 * prefix plus version, where the prefix is "bin-" or the task name. ParseVersion reads the text
 * after the prefix, and GetMaxVersion takes the highest, or EmptyVersion when there is none.
 * PrepareUpdate records that maximum as CurrentVersion. UpdateCore downloads into a temporary path
 * under the update's TempDir, and ExtractTarget unpacks it and moves the result into the new
 * version's directory. DeleteOldVersions removes older directories that CanDelete allows.
 */
using log4net;
using SolsaTec.Upgrade;
using SyvoNor.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Pri.LongPath;

// ReSharper disable LocalizableElement

namespace SolsaTec.Wpf.Infrastructure;

public class SimpleUpdateTask : UpdateTaskBase
{
    private const string Prefix = "bin-";
    private readonly string _directoryPath;
    private readonly string _namePrefix;
    private readonly Regex _patternRegex;
    public static readonly System.Version EmptyVersion = new();

    public SimpleUpdateTask(string targetDirectory, string name, bool useBinPrefix = true) : base(name)
    {
        // With the bin prefix, versions sit in a subfolder named after the task, e.g.
        // target\app\bin-1.2.3; without it they sit directly in targetDirectory, e.g.
        // target\app1.2.3.
        _directoryPath = useBinPrefix ? Path.Combine(targetDirectory, name) : targetDirectory;
        _namePrefix = useBinPrefix ? Prefix : name;
        // The prefix goes into the pattern as written, and group 1 captures everything after it.
        _patternRegex = new Regex(
            "^" + _namePrefix + "(.+)$", RegexOptions.Compiled);
    }

    protected override bool PrepareUpdate()
    {
        CurrentVersion = GetMaxVersion();
        return true;
    }

    protected override bool UpdateCore(UpdateInfo updateInfo)
    {
        using TempDirectory tempDirectory = new(Path.Combine(
            updateInfo.TempDir,
            Name + "_" + Path.GetRandomFileName()), false);
        // ExtractTarget treats the same path as the downloaded archive file, and TempDirectory's
        // cleanup deletes a file at that path, so the download is removed on dispose; extraction
        // runs only if the download returned true.
        return PrimitiveMethods.DownloadUpgradeFile(updateInfo.Url, tempDirectory.Path) && ExtractTarget(tempDirectory.Path, updateInfo.Version);
    }

    private bool ExtractTarget(string targetPath, System.Version version)
    {
        try
        {
            using var toBeCovered = new TempDirectory(targetPath + "_unzip");
            // extract to directory and move directory
            if (!SevenZipUtils.Unzip(targetPath, toBeCovered.Path))
            {
                Logger.Warn("Extracting file: " + targetPath + " failed.");
                return false;
            }

            var directories = Directory.GetDirectories(toBeCovered.Path);
            var files = Directory.GetFiles(toBeCovered.Path);
            // A single top-level folder with no loose files becomes the version's contents;
            // otherwise the empty relative path makes Move take the whole extraction root.
            var directoryToBeUpdated = directories.Length == 1 && files.Length == 0
                ? Path.GetFileName(directories.Single())
                : string.Empty;

            var newVersionDirectory = ConstructVersionedDirectoryPath(version);
            return toBeCovered.Move(directoryToBeUpdated, newVersionDirectory);
        }
        catch (System.Exception e)
        {
            // The size and hash identify the archive that failed; hashing errors yield an empty
            // string instead of a second exception.
            var sha256 = TryGetFileSha256HashCode(targetPath);
            var length = new System.IO.FileInfo(targetPath).Length;
            Logger.Error(
                string.Format("Failed to extract file: {0} of length {1} hash: {2}",
                    targetPath, length, sha256), e);
            return false;
        }
    }

    public void DeleteOldVersions()
    {
        if (!Directory.Exists(_directoryPath)) return;
        // delete {_namePrefix}* older than the newest version
        var maxVersion = GetMaxVersion();
        // Names that don't match the prefix parse to null and are kept, as is the newest version
        // itself.
        Directory.GetDirectories(_directoryPath)
            .Where(each => ParseVersion(each) is { } version && maxVersion > version)
            .Where(CanDelete)
            .ToList()
            .ForEach(it => IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(it),
                "Delete retry ({0}/{1})",
                "Failed to delete old version",
                96));
    }

    public string GetMaxVersionDirectory()
    {
        var version = GetMaxVersion();
        return version == EmptyVersion ? null : ConstructVersionedDirectoryPath(version);
    }

    public IEnumerable<string> GetAllVersionDirectories()
    {
        if (!Directory.Exists(_directoryPath)) return Enumerable.Empty<string>();
        return Directory.GetDirectories(_directoryPath)
            .Where(each => Path.GetFileName(each).StartsWith(_namePrefix));
    }

    protected virtual bool CanDelete(string directoryPath)
    {
        return true;
    }


    public System.Version GetMaxVersion()
    {
        var allVersions = GetAllVersionDirectories()
            .Select(ParseVersion);
        var versions = allVersions
            .Where(it => it is not null)
            .ToArray();
        // Max over an empty sequence of a reference type returns null, which the fallback turns
        // into EmptyVersion.
        return versions.Max() ?? EmptyVersion;
    }


    private System.Version ParseVersion(string directoryName)
    {
        var versionString = _patternRegex.Match(Path.GetFileName(directoryName));
        if (!versionString.Success) return null;
        // Version.Parse throws FormatException when the captured text, e.g. "old" from bin-old, is
        // not a version.
        return System.Version.Parse(versionString.Groups[1].Value);
    }

    private string ConstructVersionedDirectoryPath(System.Version version)
    {
        return Path.Combine(_directoryPath, _namePrefix + version.ToString(3));
    }

    private string TryGetFileSha256HashCode(string path)
    {
        try
        {
            using var sha256 = new SHA256CryptoServiceProvider();
            using var fileStream = File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            var hash = sha256.ComputeHash(fileStream);
            return string.Concat(hash.Select(it => it.ToString("x2")));
        }
        catch (System.Exception e)
        {
            var message = "Failed to calculate file: " + path + " 's sha256 hash code.";
            Logger.Error(message, e);
            return string.Empty;
        }
    }
}
