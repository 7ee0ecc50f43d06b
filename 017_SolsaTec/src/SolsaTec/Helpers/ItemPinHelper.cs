using log4net;
using SolsaTec.Common;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.IO;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Helpers
{
	/// <summary>
	/// Client app calls <see cref="BindingListRow.SetPinned(bool)"/> methods
	/// In that method
	/// 1. update database
	/// 2. call this class to set pin/unpin using NTFS ADS.
	///
	/// Mirror update service callback  <see cref="MirrorChangeNotificationService.OnChange(MirrorChangeNotificationService.MirrorChange)"/> method
	/// 1. read database
	/// 2. call  <see cref="ItemPinHelper.IsPinAdsExists(string)"/> under mirror directory
	/// </summary>
	public partial class ItemPinHelper
	{
		/// <summary>
		/// Windows cloud-file attribute bit for an item kept on the device; tested against the raw
		/// attribute value cast to int.
		/// </summary>
		private const int FILE_ATTRIBUTE_PINNED = 0x00080000;

		/// <summary>
		/// Alternate data stream that records the older pin state, and its value for pinned.
		/// </summary>
		private const string PIN_ADS = "renlenia.pin";
		private const int PIN_VALUE_1_PINNED = 1;

		/// <summary>
		/// Windows cloud-file attribute bit for an item held online only; checked separately, so an
		/// item with neither bit counts as neither pinned nor unpinned.
		/// </summary>
		private const int FILE_ATTRIBUTE_UNPINNED = 0x00100000;

		private static readonly ILog log = LogManager.GetLogger(typeof(ItemPinHelper));

		/// <summary>
		/// client app call this method
		/// </summary>
		/// <param name="nsPath"></param>
		/// <returns></returns>
		public static bool IsPinAdsExists(RenleniaPath nsPath)
		{
			Preconditions.CheckNotNull(nsPath);
			return IsPinAdsExists(nsPath.ToAbsolutePath());
		}

		/// <summary>
		/// mirror update service callback call this method
		/// </summary>
		/// <param name="absPath"></param>
		/// <returns></returns>
		public static bool IsPinAdsExists(string absPath)
		{
			Preconditions.CheckArgument(!string.IsNullOrWhiteSpace(absPath), $"wrong absPath: {absPath}");
			return NTFSUtils.IsAdsStreamExists(absPath, PIN_ADS);
		}

		private static bool IsPinAdsSet(string absPath)
		{
			Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "wrong abspath");
			Preconditions.CheckArgument(Path.IsPathRooted(absPath), "abspath expected, but got " + absPath + " in " + nameof(IsPinAdsSet));
			var (exists, str) = NTFSUtils.ReadAdsString(absPath, PIN_ADS);
			if (!exists)
			{
				return false;
			}

			// The marker holds a single character; any longer content throws rather than being
			// read as unpinned.
			Preconditions.CheckState(str.Length == 1, "Content is too long");
			return int.TryParse(str, out var r) && r == PIN_VALUE_1_PINNED;
		}

		/// <summary>
		/// 根据ADS判断是文件是否被固定
		/// </summary>
		/// <param name="nsPath"></param>
		/// <returns></returns>
		public static bool IsDataPinned(RenleniaPath nsPath)
		{
			if (CloudFileUtils.IsCloudFileEnabled)
			{
				var fullPath = nsPath.ToAbsolutePath();
				if (IOUtils.Exists(fullPath))
				{
					return ((int)File.GetAttributes(fullPath) & FILE_ATTRIBUTE_PINNED) > 0;
				}
				else
				{
					// The item itself is missing, so the nearest existing parent directory
					// decides; returns false once the walk passes the top without finding one.
					nsPath = nsPath.GetParent();

					while (nsPath != null)
					{
						fullPath = nsPath.ToAbsolutePath();
						if (Directory.Exists(fullPath))
						{
							return ((int)File.GetAttributes(fullPath) & FILE_ATTRIBUTE_PINNED) > 0;
						}
						nsPath = nsPath.GetParent();
					}

					return false;
				}
			}

			return IsDataPinnedLegacy(nsPath);
		}

		/// <summary>
		/// 根据ADS判断是文件是否被设置为仅在线模式
		/// </summary>
		/// <param name="nsPath"></param>
		/// <returns></returns>
		public static bool IsDataUnpinned(RenleniaPath nsPath)
		{
			if (CloudFileUtils.IsCloudFileEnabled)
			{
				var fullPath = nsPath.ToAbsolutePath();
				if (IOUtils.Exists(fullPath))
				{
					return (((int)File.GetAttributes(fullPath) & FILE_ATTRIBUTE_UNPINNED) > 0);
				}
				else
				{
					// Same parent walk as IsDataPinned, but when cloud files are off there is no
					// legacy marker check and the answer is always false.
					nsPath = nsPath.GetParent();
					while (nsPath != null)
					{
						fullPath = nsPath.ToAbsolutePath();
						if (Directory.Exists(fullPath))
						{
							return ((int)File.GetAttributes(fullPath) & FILE_ATTRIBUTE_UNPINNED) > 0;
						}
						nsPath = nsPath.GetParent();
					}
				}
			}

			return false;
		}


		/// <summary>
		/// 老的判断只能找到最近的父目录的ADS属性
		/// </summary>
		/// <param name="nsPath"></param>
		/// <returns></returns>
		public static bool IsDataPinnedLegacy(RenleniaPath nsPath)
		{
			if (!MirrorHelper.IsPathInMirror(nsPath))
			{
				return false;
			}

			var absPath = nsPath.ToAbsolutePath();
			if (IsPinAdsExists(absPath))
			{
				return IsPinAdsSet(absPath);
			}
			else
			{
				// An existing directory without its own marker counts as not pinned; only a file
				// or a missing path falls through to the parent walk.
				if (Directory.Exists(absPath))
				{
					return false;
				}
			}

			// Only the first existing parent directory is consulted: its marker decides, and if it
			// has none the answer is false without climbing further.
			while (!nsPath.IsRoot)
			{
				nsPath = nsPath.GetParent();

				// 以下情况下认为数据没有被固定：
				// 1. 不在镜像目录范围内
				// 2. 镜像目录所在的硬盘不存在
				// 3. (在根目录下以前发生过异常导致ADS意外删除
				Preconditions.CheckNotNull(nsPath, "can't find ads for any parent");
				absPath = nsPath.ToAbsolutePath();
				if (Directory.Exists(absPath))
				{
					if (IsPinAdsExists(absPath))
					{
						return IsPinAdsSet(absPath);
					}
					else
					{
						return false;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The same check on an absolute path in the mirror (the namespace extension has no
		/// sandbox to make a RenleniaPath from): the item's own marker, else that of its first
		/// existing parent directory inside the mirror.
		/// </summary>
		public static bool IsDataPinnedLegacy(string absPath)
		{
			if (!MirrorHelper.IsPathInMirror(absPath))
			{
				return false;
			}

			if (IsPinAdsExists(absPath))
			{
				return IsPinAdsSet(absPath);
			}
			if (Directory.Exists(absPath))
			{
				return false;
			}

			var parent = Path.GetDirectoryName(absPath);
			while (!string.IsNullOrEmpty(parent) && MirrorHelper.IsPathInMirror(parent))
			{
				if (Directory.Exists(parent))
				{
					return IsPinAdsExists(parent) && IsPinAdsSet(parent);
				}
				parent = Path.GetDirectoryName(parent);
			}

			return false;
		}

		public static bool SetPinFlag(string absPath, bool pinned)
		{
			Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath is empty");
			Preconditions.CheckArgument(Path.IsPathRooted(absPath), $"abspath expected, but got {absPath} in SetPinFlag");
			try
			{
				if (!IOUtils.Exists(absPath))
				{
					return false;
				}

				// The item kind is captured before writing, because directories and files need
				// different timestamp calls.
				var isDir = ((FileAttributes)File.GetAttributes(absPath)).HasFlag(FileAttributes.Directory);
				// Writing or deleting an alternate data stream can change the last write time, so
				// it is read first and put back only when the marker changed.
				var originalTime = GetLastWriteTimeUtc(absPath, isDir);

				var result = pinned
					? NTFSUtils.WriteAdsString(absPath, PIN_ADS, PIN_VALUE_1_PINNED.ToString(), false)
					: RemoveAdsStrema(absPath);
				if (result)
				{
					SetLastWriteTimeUtc(absPath, isDir, originalTime);
				}

				return result;
			}
			catch (Exception ex)
			{
				// Failures are logged and reported as false, never thrown to the caller.
				log.Warn("exception in " + (pinned ? "setPin" : "setUnpin") + " of " + absPath, ex);
			}

			return false;
		}

		private static void DeleteAdsStream(string absPath)
		{
			Preconditions.CheckArgument(!string.IsNullOrWhiteSpace(absPath));
			Preconditions.CheckArgument(Path.IsPathRooted(absPath), "abspath expected, but got {0}", absPath);
			var x = NTFSUtils.DeleteAds(absPath, PIN_ADS);
		}

		private static bool RemoveAdsStrema(string absPath)
		{
			if (IsPinAdsExists(absPath))
			{
				// Success is reported only when the marker is gone after the delete.
				DeleteAdsStream(absPath);
				return !IsPinAdsExists(absPath);
			}

			return false;
		}

		/// <summary>
		/// old client C# code can read this content
		///
		/// Caution!
		/// setPin/setUnpin should be called when SyncManager is paused
		/// otherwise SyncManager will delete the entry in
		/// SyncDBSchema.RECENTLY_CHANGED table, and inotify callback
		/// will add the file to the RECENTLY_CHANGED table again if using
		/// IsPinAdsSet to check the existence of ads in the file, which will
		/// cause RECENTLY_CHANGED table keeps growing until the client is undeployed.
		/// </summary>
		/// <param name="absPath"></param>
		/// <returns></returns>
		public static bool RemovePinAds(string absPath)
		{
			// Unpinning is only removing the marker; no "unpinned" value is written.
			return SetPinFlag(absPath, false);
		}

		/// <summary>
		/// 更新一个文件或者目录的时间戳
		///
		/// Windows在文件改变时会更新操作系统保存的文件创建时间，这种语义下，文件拷贝粘贴后，
		/// 时间戳会被更新成最新，但是文件内容可能和原始文件一样，故而会导致误判文件发生改变的情况
		///
		/// </summary>
		/// <param name="absPath"></param>
		public static bool Touch(string absPath)
		{
			var checkNotNull = Preconditions.CheckNotNull(absPath);
			Preconditions.CheckArgument(Path.IsPathRooted(absPath), absPath + " is not absolute path", new object[0]);
			// A missing path returns false before the try block, so only failures after this check
			// are logged.
			if (!IOUtils.Exists(absPath))
			{
				return false;
			}

			try
			{
				var isDir = ((FileAttributes)File.GetAttributes(absPath)).HasFlag(FileAttributes.Directory);
				var originalTime = GetLastWriteTimeUtc(absPath, isDir);
				// Setting the current time and then the saved time leaves the modification time
				// unchanged while the two writes still raise change notifications for the item.
				SetLastWriteTimeUtc(absPath, isDir, DateTime.UtcNow);
				SetLastWriteTimeUtc(absPath, isDir, originalTime);
				return true;
			}
			catch (Exception ex)
			{
				log.Warn("exception in touch " + absPath, ex);
				return false;
			}
		}

		private static DateTime GetLastWriteTimeUtc(string absPath, bool isDir)
		{
			return isDir ? Directory.GetLastWriteTimeUtc(absPath) : File.GetLastWriteTimeUtc(absPath);
		}

		private static void SetLastWriteTimeUtc(string absPath, bool isDir, DateTime time)
		{
			if (isDir)
			{
				Directory.SetLastWriteTimeUtc(absPath, time);
			}
			else
			{
				File.SetLastWriteTimeUtc(absPath, time);
			}
		}
	}
}
