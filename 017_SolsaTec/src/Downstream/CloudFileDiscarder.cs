/*
 * Applies a discard decision to a command's local file. Given a context and an existing file, it
 * can record a sync error typed by direction (upstream or downstream). If exclusion is requested
 * and cloud files are enabled, a document-edit temp file is turned into an in-sync placeholder,
 * and any other file is excluded.
 */
using System;
using SolsaTec.Commands;
using SolsaTec.Interceptor;
using SolsaTec.Common;
using SyvoNor.Utils;
using Renlenia.StorageProvider;
using log4net;
using SolsaTec.Helpers;

namespace Downstream
{
	internal class CloudFileDiscarder
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(CloudFileDiscarder));

		public static void ApplyDiscard(ICommand command, DiscardContext dContext)
		{
			if (dContext != null)
			{
				var absPath = command.RenleniaPath.ToAbsolutePath();
				// A missing file returns here, before any sync error is recorded.
				if (!SyvoNor.Utils.IOUtils.Exists(absPath)) return;
				if (dContext.AddToSyncError)
				{
					var errorType = dContext.IsUpstream
						? SyncErrorType.UPSTREAM_FILTERED
						: SyncErrorType.DOWNSTREAM_FILTERED;

					SyncErrorManager.Instance.RecordSyncError(command.RenleniaPath, dContext.SyncErrorReason, errorType);
				}
				if (dContext.ShouldExclude && CloudFileUtils.IsCloudFileEnabled)
				{
					// Temp files are never excluded: after the placeholder attempt, including one
					// that throws and is logged, the method returns early.
					if (RenleniaPathHelper.IsDocumentEditTempFile(absPath))
					{
						try
						{
							if (
								CloudFileService.TryConvertToPlaceholder(absPath, 0,
									Renlenia.StorageProvider.CfApi.CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC))
							{
								// Sparse placeholders are unpinned recursively; otherwise only an
								// existing UNPINNED state is reset to UNSPECIFIED.
								if (CloudFileUtils.IsSparsePlaceholder(absPath))
								{
									CloudFileService.TrySetPinState(absPath, Renlenia.StorageProvider.CfApi.CF_PIN_STATE.UNPINNED,
										Renlenia.StorageProvider.CfApi.CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE, false);
								}
								else
								{
									var info = CloudFileService.GetPlaceholderBasicInfo(absPath);
									if (info.PinState == Renlenia.StorageProvider.CfApi.CF_PIN_STATE.UNPINNED)
									{
										_ = CloudFileService.TrySetPinState(absPath, Renlenia.StorageProvider.CfApi.CF_PIN_STATE.UNSPECIFIED,
											Renlenia.StorageProvider.CfApi.CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE, false);
									}
								}

								_ = CloudFileService.TrySetInSyncState(absPath, true, false);
							}
						}
						catch (Exception e)
						{
							Log.Warn(
								string.Format(StringPool.GetString(66739), command),
								e);
						}

						return;
					}

					CloudFileService.ExcludeItem(absPath);
				}
			}
		}
	}
}
