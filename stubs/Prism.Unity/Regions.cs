// Stand-in for Prism.Wpf's region manager (Prism is not served here): a region is a ContentControl
// named with the attached RegionName; RequestNavigate puts the view registered under the target
// name in the container (or the type of that name) into it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, ContentControl> Regions = new Dictionary<string, ContentControl>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject d) => (string)d.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject d, string value) => d.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl host && e.NewValue is string name)
            {
                lock (Regions) Regions[name] = host;
            }
        }

        private readonly IContainerProvider _container;

        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        public void RequestNavigate(string regionName, string source)
        {
            ContentControl host;
            lock (Regions)
            {
                if (!Regions.TryGetValue(regionName, out host)) return;
            }
            var viewType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == source && typeof(FrameworkElement).IsAssignableFrom(t));
            if (viewType == null) return;
            host.Content = _container.Resolve(viewType);
        }
    }
}

namespace Prism.Services.Dialogs
{
    /// <summary>How a dialog was closed.</summary>
    public enum ButtonResult
    {
        Abort = 3, Cancel = 2, Ignore = 5, No = 7, None = 0, OK = 1, Retry = 4, Yes = 6
    }
}
