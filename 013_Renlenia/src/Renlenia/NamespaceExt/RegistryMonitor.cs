using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace Renlenia.NamespaceExt
{
    /// <summary>Which changes of the watched key RegistryMonitor reports (REG_NOTIFY_CHANGE_*).</summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }

    /// <summary>
    /// Watches one registry key on a background thread (advapi32 RegNotifyChangeKeyValue) and raises
    /// RegChanged after each change; a failure to open or watch the key raises Error and ends the watch.
    /// </summary>
    public sealed class RegistryMonitor : IDisposable
    {
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;
        private const int STANDARD_RIGHTS_READ = 0x00020000;

        private readonly IntPtr hive;
        private readonly string subKey;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread thread;

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            this.hive = hive == RegistryHive.LocalMachine ? HKEY_LOCAL_MACHINE : HKEY_CURRENT_USER;
            this.subKey = subKey;
        }

        public event EventHandler RegChanged;

        public event ErrorEventHandler Error;

        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; } = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;

        public void Start()
        {
            lock (stopEvent)
            {
                if (thread != null) return;
                stopEvent.Reset();
                thread = new Thread(Monitor) { IsBackground = true, Name = "RegistryMonitor" };
                thread.Start();
            }
        }

        public void Stop()
        {
            lock (stopEvent)
            {
                if (thread == null) return;
                stopEvent.Set();
                thread.Join();
                thread = null;
            }
        }

        public void Dispose()
        {
            Stop();
            stopEvent.Close();
        }

        private void Monitor()
        {
            try
            {
                int result = RegOpenKeyEx(hive, subKey, 0, STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_NOTIFY, out var key);
                if (result != 0) throw new Win32Exception(result);
                try
                {
                    using (var changed = new AutoResetEvent(false))
                    {
                        var handles = new WaitHandle[] { changed, stopEvent };
                        while (!stopEvent.WaitOne(0))
                        {
                            result = RegNotifyChangeKeyValue(key, true, RegChangeNotifyFilter, changed.SafeWaitHandle.DangerousGetHandle(), true);
                            if (result != 0) throw new Win32Exception(result);
                            if (WaitHandle.WaitAny(handles) == 0)
                            {
                                RegChanged?.Invoke(this, EventArgs.Empty);
                            }
                        }
                    }
                }
                finally
                {
                    RegCloseKey(key);
                }
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, RegChangeNotifyFilter notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);
    }
}
