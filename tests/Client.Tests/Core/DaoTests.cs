using System;
using System.Collections.Generic;
using System.IO;
using SolsaTec.Common;
using SolsaTec.DAO;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// The signed-in user's database (RenleniaDb, a real SQLite file in the user's data folder)
    /// through the DAO classes.
    /// </summary>
    [Collection(ClientState.Name)]
    public class DaoTests : IDisposable
    {
        private static bool schemaCreated;
        private readonly string previousUser = SignedInUsers.Instance.ActiveUser;

        public DaoTests()
        {
            SignedInUsers.Instance.SwitchActiveAccount("dao-test@example.invalid");
            // The next request opens the database file of this account.
            RenleniaDb.Instance.Close();
            if (!schemaCreated)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SolsaTec.Helpers.UserDataPathHelper.RENLENIA_DB_FILE));
                LockedFileDAO.CreateSchema();
                schemaCreated = true;
            }
        }

        public void Dispose()
        {
            if (previousUser != null)
            {
                SignedInUsers.Instance.SwitchActiveAccount(previousUser);
            }
            RenleniaDb.Instance.Close();
        }

        private static NSSandbox Sandbox(long id)
        {
            return new NSSandbox(id, 77, Path.Combine(TestHome.Root, "sync" + id));
        }

        [Fact]
        public void LockedFileIsStoredReadBackAndRemoved()
        {
            var sandbox = Sandbox(1);
            var path = RenleniaPath.FromRenleniaPath(sandbox, "/docs/a.docx");

            LockedFileDAO.AddFile(path, new LockInfo("alice@example.invalid", "Alice", 1700000000000L, "PC-1", 5));

            Assert.True(File.Exists(SolsaTec.Helpers.UserDataPathHelper.RENLENIA_DB_FILE));
            var stored = LockedFileDAO.GetAllFile(sandbox);
            Assert.Single(stored);
            var info = stored["/docs/a.docx"];
            Assert.Equal("alice@example.invalid", info.UserName);
            Assert.Equal("PC-1", info.MachineName);
            Assert.Equal(5, info.OpOrderStamp);

            LockedFileDAO.RemoveFile(path);
            Assert.Empty(LockedFileDAO.GetAllFile(sandbox));
        }

        [Fact]
        public void LocksOfOneSyncFolderAreNotSeenInAnother()
        {
            var first = Sandbox(2);
            var second = Sandbox(3);
            LockedFileDAO.AddFile(RenleniaPath.FromRenleniaPath(first, "/x.txt"), new LockInfo("bob@example.invalid", "Bob", 1L, "PC-2", 1));

            Assert.Empty(LockedFileDAO.GetAllFile(second));
            Assert.Single(LockedFileDAO.GetAllFile(first));
        }

        [Fact]
        public void RelockingAFileKeepsOnlyTheNewerLock()
        {
            // FileLockTable.PutLockInfo stores a lock that replaces an earlier one of the same file.
            var sandbox = Sandbox(4);
            var path = RenleniaPath.FromRenleniaPath(sandbox, "/docs/plan.xlsx");

            LockedFileDAO.AddFile(path, new LockInfo("alice@example.invalid", "Alice", 1700000000L, "PC-1", 5));
            LockedFileDAO.AddFile(path, new LockInfo("bob@example.invalid", "Bob", 1700000100L, "PC-2", 6));

            var stored = LockedFileDAO.GetAllFile(sandbox);
            Assert.Single(stored);
            Assert.Equal("bob@example.invalid", stored["/docs/plan.xlsx"].UserName);
            Assert.Equal(6, LockedFileDAO.GetFile(path).OpOrderStamp);
        }

        [Fact]
        public void AThirdAccountIsRefusedAndTheActiveOneStaysActive()
        {
            // At most two accounts are stored: new ones are added until one is refused.
            var added = new List<string>();
            try
            {
                Exception refused = null;
                for (var i = 0; refused == null && i < 3; i++)
                {
                    var before = SignedInUsers.Instance.ActiveUser;
                    var account = "account" + i + "@example.invalid";
                    refused = Record.Exception(() => SignedInUsers.Instance.SwitchActiveAccount(account));
                    if (refused == null)
                    {
                        added.Add(account);
                    }
                    else
                    {
                        Assert.Equal(before, SignedInUsers.Instance.ActiveUser);
                    }
                }
                Assert.IsType<InvalidOperationException>(refused);
            }
            finally
            {
                added.ForEach(SignedInUsers.Instance.RemoveUserFromConfig);
            }
        }
    }
}
