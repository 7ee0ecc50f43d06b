// Stand-in for Prism.Unity's PrismApplication (Prism is not served here): a WPF Application that
// builds a Unity container, lets the program register its types, creates the shell and then calls
// OnInitialized, in that order.
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var extension = new UnityContainerExtension(new UnityContainer());
            Container = extension;
            extension.RegisterInstance(typeof(IContainerProvider), extension);
            extension.RegisterInstance(typeof(IContainerRegistry), extension);
            extension.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            extension.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            RegisterTypes(extension);
            var shell = CreateShell();
            if (shell != null)
            {
                MainWindow = shell;
                shell.Show();
            }
            OnInitialized();
        }

        /// <summary>The program registers its types here.</summary>
        protected virtual void RegisterTypes(IContainerRegistry containerRegistry) { }

        /// <summary>The main window, or null for a program without one.</summary>
        protected virtual Window CreateShell() => null;

        protected virtual void OnInitialized() { }
    }
}
