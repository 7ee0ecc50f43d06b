/*
 * Moves every signed-in user's data folders from the old root to the new root, then points the
 * signed-in users at the new root and rewrites each user's local sandbox database so mirror
 * sandboxes refer to their new location. Migrate runs three steps in a fixed order: move the
 * folders, switch the root path, then update the sandbox records. If a move fails and the copy
 * fallback also fails, earlier direct moves are undone and the exception leaves Migrate, so the
 * root path is never switched. The old folders are deleted later on a pool thread.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using System.Threading;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
namespace App.Resources
{
	internal class UserRootMigrator
	{
		/// <summary>
		/// Records one successful direct move so RollbackMoves can reverse it. Both paths must be
		/// non-empty.
		/// </summary>
		private class DirectoryMove
		{
			private readonly string source;
			private readonly string destination;
			public DirectoryMove(string source, string destination)
			{
				Preconditions.CheckArgument(!string.IsNullOrEmpty(source));
				Preconditions.CheckArgument(!string.IsNullOrEmpty(destination));
				this.source = source;
				this.destination = destination;
			}

			public string Source
			{
				get
				{
					return source;
				}
			}

			public string Destination
			{
				get
				{
					return destination;
				}
			}
		}

		private readonly string oldRootPath;

		private readonly string newRootPath;

		/// <summary>
		/// Holds only folders moved by Directory.Move. Folders that fell back to copying are not
		/// recorded here, so they are not reverted.
		/// </summary>
		private readonly List<DirectoryMove> completedMoves = new List<DirectoryMove>();

		/// <summary>
		/// Source folders handed to MoveDirectory. DeleteBackupFolders reads this list once all
		/// moves have finished.
		/// </summary>
		private readonly List<string> movedFolders = new List<string>();

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		internal UserRootMigrator(WatchDogNotifier.UserRootMigrateParam migrateParam)
		{
			oldRootPath = migrateParam.OldPath;
			newRootPath = migrateParam.NewPath;
		}

		/// <summary>
		/// SetUserRootPath runs after the folders move and before UpdateSandboxPaths.
		/// UpdateSandboxPaths reads each user's MirrorDir as the new location of the mirror folder.
		/// </summary>
		public void Migrate()
		{
			MirrorUserData();
			Log.Info("updating SignedInUsers default root path to " + newRootPath);
			SolsaTec.Common.SignedInUsers.Instance.SetUserRootPath(newRootPath);
			UpdateSandboxPaths();
			SandboxRegistry.ReloadIfCreated();
		}

		private void MirrorUserData()
		{
			Log.Info("Mirroring data from " + oldRootPath + " to " + newRootPath);
			List<SolsaTec.Common.SignedInUsers.UserDataPath> allUserPaths = SolsaTec.Common.SignedInUsers.Instance.GetAllUserPaths();
			List<string> list = new List<string>();
			foreach (SolsaTec.Common.SignedInUsers.UserDataPath item in allUserPaths)
			{
				list.AddRange(item.AllPathsUnderUserRoot);
			}
			foreach (string folder in list)
			{
				// Folders that do not exist are skipped and not added to movedFolders.
				if (Directory.Exists(folder))
				{
					string fileName = Path.GetFileName(folder);
					// Only the last path segment is kept. For example, "C:\old\mirror" with
					// newRootPath "D:\new" goes to "D:\new\mirror".
					string dest = Path.Combine(newRootPath, fileName);
					MoveDirectory(folder, dest);
					movedFolders.Add(folder);
				}
			}
			Log.Info("Data mirroring was finished. Backup data under " + oldRootPath + " to " + newRootPath + " was no longer needed and will be deleted.");
			// Queued only after every folder is handled, so the list is complete. Deletion runs in
			// the background while Migrate goes on to update the databases.
			ThreadPool.QueueUserWorkItem(DeleteBackupFolders);
		}

		private void UpdateSandboxPaths()
		{
			foreach (SolsaTec.Common.SignedInUsers.UserDataPath allUserPath in SolsaTec.Common.SignedInUsers.Instance.GetAllUserPaths())
			{
				// Rebuilds the old mirror folder by putting the last segment of the current
				// MirrorDir under the old root. This assumes the folder name is the same under
				// both roots.
				string oldMirrorDir = Path.Combine(oldRootPath, Path.GetFileName(allUserPath.MirrorDir));
				string dbPath = Path.Combine(allUserPath.DbDir, StringTable.DecodeString(58913));
				Log.Info(StringTable.DecodeString(62532) + allUserPath.AccountName + StringTable.DecodeString(62611) + dbPath);
				try
				{
					// A user without the database file is skipped, and the loop moves on to the
					// next user.
					if (!File.Exists(dbPath))
					{
						continue;
					}
					using (SQLiteConnection connection = new SQLiteConnection(StringTable.DecodeString(62622) + dbPath + StringTable.DecodeString(62647)))
					{
						connection.Open();
						string tableQuery = StringTable.DecodeString(62670);
						string tablePattern = StringTable.DecodeString(62854)
							.Replace(StringTable.DecodeString(62873), StringTable.DecodeString(62876))
							.Replace(StringTable.DecodeString(62881), StringTable.DecodeString(62884))
							.Replace(StringTable.DecodeString(62889), StringTable.DecodeString(62892));
						tablePattern += StringTable.DecodeString(62881);
						List<string> tableNames = new List<string>();
						using (SQLiteCommand command = connection.CreateCommand())
						{
							command.CommandText = tableQuery;
							command.Parameters.AddWithValue(StringTable.DecodeString(62897), tablePattern);
							command.Parameters.AddWithValue(StringTable.DecodeString(62922), StringTable.DecodeString(62873));
							using (SQLiteDataReader reader = command.ExecuteReader())
							{
								while (reader.Read())
								{
									tableNames.Add(reader.GetString(0));
								}
							}
						}
						// Table names are gathered first, so the reader is closed before more
						// commands run on the same connection.
						foreach (string tableName in tableNames)
						{
							string sandboxJson = null;
							string selectSql = StringTable.DecodeString(62937) + tableName + StringTable.DecodeString(62974);
							using (SQLiteCommand selectCommand = connection.CreateCommand())
							{
								selectCommand.CommandText = selectSql;
								selectCommand.Parameters.AddWithValue(StringTable.DecodeString(63005), StringTable.DecodeString(63014));
								using (SQLiteDataReader reader = selectCommand.ExecuteReader())
								{
									if (reader.Read())
									{
										sandboxJson = reader.GetString(0);
									}
								}
							}
							// Tables with no matching row or an empty value are left alone.
							if (string.IsNullOrEmpty(sandboxJson))
							{
								continue;
							}
							NSSandbox sandbox = NSSandbox.FromJson(sandboxJson);
							// Only sandboxes that belong to the old mirror folder are rewritten.
							if (!MirrorHelper.IsMirrorSandbox(oldMirrorDir, sandbox))
							{
								continue;
							}
							string folderName = Path.GetFileName(sandbox.LocalAbsPath);
							string newLocalPath = Path.Combine(allUserPath.MirrorDir, folderName);
							// The new sandbox keeps the same ID and Magic, and only its local path
							// changes. Both sets of table names come from GetTableName, so they
							// follow that change.
							NSSandbox newSandbox = new NSSandbox(sandbox.ID, sandbox.Magic, newLocalPath);
							NSSandboxDAO.TableNamePair oldTables = NSSandboxDAO.GetTableName(sandbox);
							NSSandboxDAO.TableNamePair newTables = NSSandboxDAO.GetTableName(newSandbox);
							Log.Info(string.Format(StringTable.DecodeString(63039), sandbox));
							// All three statements run in one transaction for each sandbox. If any
							// one throws, succeeded stays false and the transaction rolls back.
							// The exception then reaches the per-user catch, which skips that
							// user's remaining tables.
							using (SQLiteTransaction transaction = connection.BeginTransaction())
							{
								bool succeeded = false;
								try
								{
									using (SQLiteCommand updateCommand = connection.CreateCommand())
									{
										updateCommand.CommandText = StringTable.DecodeString(63128) + oldTables.ConfigTableName + StringTable.DecodeString(63153) + newTables.ConfigTableName;
										updateCommand.ExecuteNonQuery();
										updateCommand.CommandText = StringTable.DecodeString(63128) + oldTables.ObjectTableName + StringTable.DecodeString(63153) + newTables.ObjectTableName;
										updateCommand.ExecuteNonQuery();
										updateCommand.CommandText = StringTable.DecodeString(63176) + newTables.ConfigTableName + StringTable.DecodeString(63203);
										// The parameters are added only before the third
										// statement. The two statements before it take none.
										updateCommand.Parameters.AddWithValue(StringTable.DecodeString(63005), StringTable.DecodeString(63014));
										updateCommand.Parameters.AddWithValue(StringTable.DecodeString(63270), newSandbox.ToJson());
										updateCommand.ExecuteNonQuery();
										succeeded = true;
										Log.Info(StringTable.DecodeString(63283) + sandbox.LocalAbsPath + " to " + newLocalPath);
									}
								}
								finally
								{
									if (succeeded)
									{
										transaction.Commit();
									}
									else
									{
										transaction.Rollback();
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are caught per user, so a failure for one account still lets the
					// other accounts be processed.
					Log.Error(StringTable.DecodeString(63386) + allUserPath.AccountName, ex);
				}
			}
		}

		/// <summary>
		/// Tries a direct move first. If that throws, it clears the destination and copies the tree
		/// instead.
		/// </summary>
		private void MoveDirectory(string src, string dest)
		{
			try
			{
				if (Directory.Exists(src))
				{
					Directory.Move(src, dest);
					completedMoves.Add(new DirectoryMove(src, dest));
				}
			}
			catch (Exception ex)
			{
				Log.Warn("failed to move folder directly from " + src + " to " + dest + StringTable.DecodeString(63501), ex);
				try
				{
					// The destination is deleted first so the copy starts from an empty target.
					IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(dest));
					IOUtils.RecursiveDirectoryCopy(src, dest);
				}
				catch (Exception copyEx)
				{
					Log.Error("failed to move folder by copying from " + src + " to " + dest + ". Move folder failed.", copyEx);
					RollbackMoves();
					// Rethrows the copy failure (the exception of the innermost catch), not the first one.
					throw;
				}
			}
		}

		private void RollbackMoves()
		{
			// Reverses moves in the order they were recorded. Each failure is logged and skipped,
			// so the other moves are still attempted.
			foreach (DirectoryMove move in completedMoves)
			{
				try
				{
					Directory.Move(move.Destination, move.Source);
				}
				catch (Exception ex)
				{
					Log.Warn("failed to move folder directly from " + move.Destination + " to " + move.Source, ex);
				}
			}
		}

		/// <summary>
		/// The state argument is not used. Delete failures are handled quietly by
		/// DeleteDirectoryQuietly.
		/// </summary>
		private void DeleteBackupFolders(object state)
		{
			foreach (string item in movedFolders)
			{
				Log.Info("Deleting backup folder: " + item);
				IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(item));
			}
		}
	}
}
