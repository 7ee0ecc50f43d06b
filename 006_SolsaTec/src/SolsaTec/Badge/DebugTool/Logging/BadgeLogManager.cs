/*
 * Process-wide singleton that keeps a capped in-memory list of BadgeLog entries and passes each
 * new entry to an optional callback.
 */
using System;
using System.Collections.Generic;

namespace SolsaTec.Badge.DebugTool.Logging
{
    public class BadgeLogManager
    {
        private static readonly Lazy<BadgeLogManager> instance = new Lazy<BadgeLogManager>(() => new BadgeLogManager());

        private bool isInitialized;

        public Action<BadgeLog>? AppendLogAction { get; set; }

        public List<BadgeLog>? BadgeLogs { get; set; }

        public static BadgeLogManager Instance => instance.Value;

        public void Initialize()
        {
            // Replaces any existing list, so a second Initialize call drops stored entries.
            BadgeLogs = new List<BadgeLog>();
            isInitialized = true;
        }

        public void AppendLog(BadgeLog log)
        {
            // The first AppendLog initializes lazily when Initialize was never called.
            if (!isInitialized)
            {
                Initialize();
            }
            BadgeLogs?.Add(log);
            var logs = BadgeLogs;
            // Once the list passes 1000 entries, the oldest 500 are dropped; 1001 entries become
            // 501.
            if (logs != null && logs.Count > 1000)
            {
                logs.RemoveRange(0, 500);
            }
            // The callback runs after trimming, on the thread that appended the log.
            AppendLogAction?.Invoke(log);
        }
    }
}
