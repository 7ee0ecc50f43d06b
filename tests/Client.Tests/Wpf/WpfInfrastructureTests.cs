using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Prism.Mvvm;
using SolsaTec.Upgrade;
using SolsaTec.Wpf.Infrastructure;
using SolsaTec.Wpf.Infrastructure.PropertyObservers;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using Xunit;

namespace Client.Tests.Wpf
{
    /// <summary>
    /// The WPF layer's plain logic (008): versioned component updates, the lock that serializes update
    /// tasks (UpgradeThread) and observed property paths.
    /// </summary>
    public class WpfInfrastructureTests
    {
        [Fact]
        public void UpdateInstallsTheNewVersionFolderAndOldOnesArePruned()
        {
            var root = Path.Combine(Path.GetTempPath(), "wpf-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Probe", "bin-1.0.0"));
            var source = Path.Combine(root, "pkg");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "app.txt"), "1.2.0");
            var package = Path.Combine(root, "probe-1.2.0.zip");
            new FastZip().CreateZip(package, source, true, null);
            var info = JsonConvert.DeserializeObject<LatestVersionInfo>(
                $"{{\"stVer\":\"1.2.0\",\"exVer\":\"1.2.0\",\"stUrl\":\"{new Uri(package).AbsoluteUri}\",\"exUrl\":\"{new Uri(package).AbsoluteUri}\"}}");
            var tmp = Path.Combine(root, "tmp");
            Directory.CreateDirectory(tmp);

            var task = new SimpleUpdateTask(root, "Probe");
            var completed = false;
            task.Completed += () => completed = true;
            task.Update(info, tmp);
            task.DeleteOldVersions();

            Assert.True(completed);
            Assert.Equal(new Version(1, 2, 0), task.CurrentVersion);
            Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(task.GetMaxVersionDirectory(), "app.txt")));
            Assert.Equal(new[] { "bin-1.2.0" },
                Array.ConvertAll(Directory.GetDirectories(Path.Combine(root, "Probe")), Path.GetFileName));
            Directory.Delete(root, true);
        }

        private class Child : BindableBase
        {
            private int _count;
            public int Count { get => _count; set => SetProperty(ref _count, value); }
        }

        private class Parent : BindableBaseEx
        {
            private Child _child = new Child();
            public Child Child { get => _child; set => SetProperty(ref _child, value); }

            public Parent() { Make("Summary").Observe(() => Child.Count); }
        }

        [Fact]
        public void ObservedPathRaisesTheViewModelPropertyAndFollowsAReplacedChild()
        {
            var parent = new Parent();
            var raised = new List<string>();
            parent.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            var oldChild = parent.Child;

            oldChild.Count = 1;
            parent.Child = new Child();
            parent.Child.Count = 2;
            oldChild.Count = 3;

            // Count on the first child; the swap (the path's own handler runs before this one); Count on
            // the new child. The old child is let go.
            Assert.Equal(new[] { "Summary", "Summary", "Child", "Summary" }, raised);
        }

        private string _title;

        [Fact]
        public void PriorityPropertyTakesTheFirstProviderThatHasAValue()
        {
            var title = new PriorityProperty<string>().ForProperty(() => _title)
                .SetProvider(() => null).SetProvider(() => "cached").SetProvider(() => "server");

            Assert.Equal("cached", title.GetValue("none"));
            Assert.Equal("cached", _title);
        }

        [Fact]
        public void CallsQueuedOnTheUpdateLockRunOnceEachInOrder()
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
