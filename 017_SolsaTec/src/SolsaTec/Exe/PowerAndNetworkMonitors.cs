using System;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace Renlenia.Common.Monitors
{
    /// <summary>
    /// Watches the Windows battery-saver flag (GetSystemPowerStatus, SystemStatusFlag) and raises
    /// <see cref="BatterySaverStatusChanged"/> when it flips. SyncThread pauses sync on it when
    /// auto-pause is set. Where the call is not available (not Windows) the saver reads as off.
    /// </summary>
    public sealed class BatterySaverMonitor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BatterySaverMonitor));
        private static readonly Lazy<BatterySaverMonitor> instance = new Lazy<BatterySaverMonitor>(() => new BatterySaverMonitor());
        private readonly Timer timer;
        private bool lastStatus;

        public static BatterySaverMonitor Instance => instance.Value;

        public event Action<bool> BatterySaverStatusChanged;

        private BatterySaverMonitor()
        {
            lastStatus = IsBatterySaverOn();
            timer = new Timer(_ => Poll(), null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        public bool IsBatterySaverOn()
        {
            try
            {
                return GetSystemPowerStatus(out var status) && status.SystemStatusFlag == 1;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return false;
            }
        }

        private void Poll()
        {
            var now = IsBatterySaverOn();
            if (now == lastStatus) return;
            lastStatus = now;
            Logger.Info("Battery saver status changed: " + now);
            BatterySaverStatusChanged?.Invoke(now);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);
    }

    /// <summary>
    /// Tells SyncThread whether the current internet connection is metered and raises
    /// <see cref="MeteredConnectionStatusChanged"/> when that changes. The connection cost comes
    /// from the WinRT network-information API, which this build has no access to (Windows 10
    /// only): the connection reads as not metered.
    /// </summary>
    public sealed class MeteredNetworkStatusMonitor
    {
        private static readonly Lazy<MeteredNetworkStatusMonitor> instance =
            new Lazy<MeteredNetworkStatusMonitor>(() => new MeteredNetworkStatusMonitor());

        public static MeteredNetworkStatusMonitor Instance => instance.Value;

        public event Action<bool> MeteredConnectionStatusChanged;

        public bool IsOnMeteredNetworkConnection()
        {
            return false;
        }
    }
}
