using System.Collections.Generic;
using SolsaTec.Wpf.Infrastructure;
using Xunit;

namespace Client.Tests.Wpf
{
    /// <summary>
    /// Update tasks of one type are serialized through an AsyncLocker (UpgradeThread): calls made
    /// while it is locked run once each after the unlock.
    /// </summary>
    public class UpgradeLockMendTests
    {
        [Fact]
        public void CallsQueuedWhileLockedRunOnceEachInOrder()
        {
            var locker = new AsyncLocker();
            var runs = new List<string>();

            locker.IsLocked = true;
            locker.Await(() => runs.Add("a"));
            locker.Await(() => runs.Add("b"));
            locker.Await(() => runs.Add("c"));
            locker.IsLocked = false;

            Assert.Equal(new[] { "a", "b", "c" }, runs);
            Assert.False(locker.IsLocked);
        }
    }
}
