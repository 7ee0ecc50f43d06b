/*
 * Marks a local item as in sync with the cloud files platform and then tells the shell about the
 * change. Run exits quietly when the item is in a callback, its sandbox is not registered or the
 * file is absent, and logs any exception as a warning instead of rethrowing it.
 */
using System;
using Downstream;
using log4net;
using Renlenia.StorageProvider;
using static Renlenia.StorageProvider.CfApi;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Common
{
	[Serializable]
	public class SetItemInSyncTask : IRunnable
	{
		public SetItemInSyncTask(RenleniaPath nsPath)
		{
			this._nsPath = nsPath;
		}

		public void Run()
		{
			try
			{
				if (UserSession.GetInstance().IsItemInCallback(this._nsPath))
				{
					if (SetItemInSyncTask.logger.IsDebugEnabled)
					{
						SetItemInSyncTask.logger.Debug(string.Format("Ignore set item ${0} in callback.", this._nsPath));
					}
				}
				else if (Downstream.SandboxRegistry.SandboxRegistry.Instance.FindContextById(this._nsPath.Sandbox.ID) != null)
				{
					string absolutePath = this._nsPath.ToAbsolutePath();
					if (IOUtils.Exists(absolutePath))
					{
						bool inSync;
						// An existing cloud file item only has its in-sync state set; any other
						// file is converted to a placeholder with the in-sync flag.
						if (CloudFileUtils.IsCloudFileItem(absolutePath))
						{
							inSync = CloudFileService.TrySetInSyncState(absolutePath, true, false);
						}
						else
						{
							inSync = CloudFileService.TryConvertToPlaceholder(this._nsPath.ToAbsolutePath(), 0L, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC);
						}
						if (inSync)
						{
							RenleniaPath renleniaPath = this._nsPath;
							// The item itself is always notified; each parent is then notified
							// unless it is syncing or already in sync, which stops the walk
							// without notifying that parent.
							while (renleniaPath != null)
							{
								ShellHelper.NotifyShellItemChange(renleniaPath);
								renleniaPath = renleniaPath.GetParent();
								if (renleniaPath != null)
								{
									if (UserSession.GetInstance().IsItemSyncing(renleniaPath))
									{
										break;
									}
									if (UserSession.GetInstance().IsInSyncState(renleniaPath))
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				SetItemInSyncTask.logger.Warn(string.Format("Unable to update placeholder ‘{0}’ in sync state", this._nsPath), ex);
			}
		}

		private readonly RenleniaPath _nsPath;

		private static readonly ILog logger = LogManager.GetLogger(typeof(SetItemInSyncTask));
	}
}
