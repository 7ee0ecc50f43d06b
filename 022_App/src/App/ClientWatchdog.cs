/*
 * Keeps a client process running from a background thread: each pass tries to open a named event,
 * and when that event cannot be opened it launches the client executable, waits for it to exit,
 * and goes round again. Launches are throttled by a nested limiter, and the whole process exits
 * when the limiter refuses or when debug mode is on. Callers hand in launch arguments through
 * write-only properties; the next launch consumes each value and clears it, so it is passed only
 * once. The client comes from the highest-versioned sibling directory that matches a pattern, or
 * else from the running assembly's own directory.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

using log4net;
using Pri.LongPath;


using System.Diagnostics;
using System.IO;
using System.Linq;
using JWT.Algorithms;

#nullable disable
namespace App;

internal class ClientWatchdog
{
    private const string ClientExecutableName = "SolsaTec.exe";
    /// <summary>
    /// Counts launches in a sliding time window; its count is also passed to the client as an
    /// argument.
    /// </summary>
    private readonly ClientWatchdog.RestartLimiter restartLimiter;
    private readonly Thread watchThread;
    /// <summary>
    /// The pending argument fields and the detach flag are guarded by lock(this), which the setters
    /// and the Take methods share.
    /// </summary>
    private string primaryArgument;
    private string lastArgument;
    private string secondaryArgument;
    private string tertiaryArgument;
    private string quaternaryArgument;
    private string quinaryArgument;
    private bool detachFlag;
    /// <summary>
    /// Volatile because Stop writes it on the caller's thread while the watch thread reads it.
    /// </summary>
    private volatile bool stopRequested;
    private const string BinDirectoryPrefix = "bin-";
    private readonly bool useToken;

    public string LastArgument
    {
        set
        {
            lock (this)
                lastArgument = value;
        }
    }

    public string PrimaryArgument
    {
        set
        {
            lock (this)
                primaryArgument = value;
        }
    }

    public string SecondaryArgument
    {
        set
        {
            lock (this)
                secondaryArgument = value;
        }
    }

    public string TertiaryArgument
    {
        set
        {
            lock (this)
                tertiaryArgument = value;
        }
    }

    public string QuaternaryArgument
    {
        set
        {
            lock (this)
                quaternaryArgument = value;
        }
    }

    public string QuinaryArgument
    {
        set
        {
            lock (this)
                quinaryArgument = value;
        }
    }

    public bool DetachFlag
    {
        set
        {
            lock (this)
                detachFlag = value;
        }
    }

    /// <summary>
    /// The thread is created here but not started; being a background thread, it does not keep the
    /// process alive on its own.
    /// </summary>
    public ClientWatchdog(bool useToken)
    {
        this.useToken = useToken;
        this.restartLimiter = new ClientWatchdog.RestartLimiter();
        this.watchThread = new Thread(new ThreadStart(this.WatchLoop))
        {
            IsBackground = true
        };
    }

    private static readonly ILog Log = LogManager.GetLogger(typeof (ClientWatchdog));
    private static readonly byte[] TokenSecret = global::System.Text.Encoding.ASCII.GetBytes(StringTable.GetString(2109));
    private readonly Regex versionDirectoryPattern = new Regex(StringTable.GetString(2060), RegexOptions.Compiled);

    public void Start()
    {
        // Start can run only once, because a Thread that has been started cannot be started again.
        this.stopRequested = false;
        this.watchThread.Start();
    }

    public void Stop()
    {
        // Only sets the flag; the loop checks it only after the named event fails to open.
        this.stopRequested = true;
    }

    public void ResetRestartLimit()
    {
        // Clears the count so that a run of failed launches no longer moves toward the exit limit.
        this.restartLimiter.Reset();
    }

    /// <summary>
    /// Read-and-clear under the lock, so a value set between two launches is used by exactly one
    /// launch, and a value set during a launch waits for the next one.
    /// </summary>
    private string TakeLastArgument()
    {
        lock (this)
        {
            string value = this.lastArgument;
            this.lastArgument = null;
            return value;
        }
    }

    private string TakePrimaryArgument()
    {
        lock (this)
        {
            string value = this.primaryArgument;
            this.primaryArgument = null;
            return value;
        }
    }

    private string TakeSecondaryArgument()
    {
        lock (this)
        {
            string value = this.secondaryArgument;
            this.secondaryArgument = null;
            return value;
        }
    }

    private string TakeTertiaryArgument()
    {
        lock (this)
        {
            string value = this.tertiaryArgument;
            this.tertiaryArgument = null;
            return value;
        }
    }

    private string TakeQuaternaryArgument()
    {
        lock (this)
        {
            string value = this.quaternaryArgument;
            this.quaternaryArgument = null;
            return value;
        }
    }

    private string TakeQuinaryArgument()
    {
        lock (this)
        {
            string value = this.quinaryArgument;
            this.quinaryArgument = null;
            return value;
        }
    }

    /// <summary>
    /// Resets to false after reading, so a detach request applies to one launch only.
    /// </summary>
    private bool TakeDetachFlag()
    {
        lock (this)
        {
            bool value = this.detachFlag;
            this.detachFlag = false;
            return value;
        }
    }

    private void WatchLoop()
    {
        while (true)
        {
            try
            {
                // An open event waited on with a 5 second timeout; whether signalled or timed out,
                // the loop simply tries again, with an extra 3 second pause after a signal.
                using (EventWaitHandle eventWaitHandle = EventWaitHandle.OpenExisting(StringTable.GetString(1538)))
                {
                    if (eventWaitHandle.WaitOne(new TimeSpan(0, 0, 5), true))
                        Thread.Sleep(new TimeSpan(0, 0, 3));
                }
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                // In debug mode the client is never relaunched; the process exits when the event
                // is missing.
                if (Bootstrapper.DebugMode)
                {
                    this.ExitProcess();
                    break;
                }
                if (!this.stopRequested)
                {
                    // Each missing-event pass costs one attempt; once the limiter refuses, the
                    // process exits instead of launching.
                    if (this.restartLimiter.TryAcquire())
                    {
                        this.LaunchClient();
                        // LaunchClient blocks until the client exits, so this pause comes after
                        // the client has ended, before the event is probed again.
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));
                    }
                    else
                        this.ExitProcess();
                }
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the path, attaches the arguments built from pending values, and runs the client
    /// synchronously; a start failure is logged and swallowed, so the loop retries under the
    /// limiter.
    /// </summary>
    private void LaunchClient()
    {
        string clientPath = global::Pri.LongPath.Path.Combine(GetClientDirectory(), StringTable.GetString(1611));
        Process process = new Process()
        {
            StartInfo = {
                FileName = clientPath
            }
        };
        this.BuildArguments(process.StartInfo);
        ClientWatchdog.Log.Info(StringTable.GetString(1648) + clientPath + StringTable.GetString(1711));
        try
        {
            process.Start();
            process.WaitForExit();
        }
        catch (Exception ex)
        {
            ClientWatchdog.Log.Error("Could not start client: " + clientPath, ex);
        }
    }

    /// <summary>
    /// Looks in the parent of the entry assembly's directory for matching versioned directories and
    /// picks the highest version.
    /// </summary>
    private string GetClientDirectory()
    {
        string path = global::Pri.LongPath.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        string parent = global::Pri.LongPath.Path.GetDirectoryName(path);
        // Versions compare numerically, so between directories for 1.2.3 and 1.10.0 the latter
        // wins; Max over an empty sequence of references yields null.
        Version version = global::Pri.LongPath.Directory.EnumerateDirectories(parent, StringTable.GetString(1718), SearchOption.TopDirectoryOnly).Select<string, Version>(new Func<string, Version>(this.ParseVersionDirectory)).Where<Version>(candidate => candidate != null).Max<Version>();
        // ToString(3) keeps major, minor and build; with no match the entry assembly's own
        // directory is used.
        return !(version == null) ? global::Pri.LongPath.Path.Combine(parent, StringTable.GetString(1729) + version.ToString(3)) : path;
    }

    private Version ParseVersionDirectory(string directory)
    {
        string fileName = global::Pri.LongPath.Path.GetFileName(directory);
        Match match = this.versionDirectoryPattern.Match(fileName);
        // Returns null for names the pattern does not match, and those are filtered out before
        // Max.
        return !match.Success ? null : Version.Parse(match.Groups[1].Value);
    }

    /// <summary>
    /// Arguments are appended in a fixed order: attempt count, optional token, the five numbered
    /// values, detach switch, then the last value; empty or null values are left out.
    /// </summary>
    private void BuildArguments(ProcessStartInfo startInfo)
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        // The count is read after TryAcquire, so the first launch in a window passes 1.
        stringBuilder.Append(StringTable.GetString(1738)).Append(this.restartLimiter.AttemptCount);
        if (this.useToken)
        {
            // An HMAC-SHA256 signed token whose only claim is a Unix time 10 seconds ahead of now.
            string token = new JWT.Builder.JwtBuilder().WithAlgorithm((IJwtAlgorithm) new HMACSHA256Algorithm()).WithSecret(ClientWatchdog.TokenSecret).AddClaim(StringTable.GetString(1759), (object) DateTimeOffset.UtcNow.AddSeconds(10.0).ToUnixTimeSeconds()).Encode();
            stringBuilder.Append(StringTable.GetString(1766)).Append(token);
        }
        string primary = this.TakePrimaryArgument();
        if (!string.IsNullOrEmpty(primary))
        {
            stringBuilder.Append(StringTable.GetString(1795)).Append(primary);
        }
        string secondary = this.TakeSecondaryArgument();
        if (!string.IsNullOrEmpty(secondary))
        {
            stringBuilder.Append(StringTable.GetString(1818)).Append(secondary);
        }
        string tertiary = this.TakeTertiaryArgument();
        if (!string.IsNullOrEmpty(tertiary))
        {
            stringBuilder.Append(StringTable.GetString(1847)).Append(tertiary);
        }
        string quaternary = this.TakeQuaternaryArgument();
        if (!string.IsNullOrEmpty(quaternary))
        {
            stringBuilder.Append(StringTable.GetString(1884)).Append(quaternary);
        }
        string quinary = this.TakeQuinaryArgument();
        if (!string.IsNullOrEmpty(quinary))
        {
            stringBuilder.Append(StringTable.GetString(1921)).Append(quinary);
        }
        if (this.TakeDetachFlag())
        {
            stringBuilder.Append(StringTable.GetString(1978));
        }
        string last = this.TakeLastArgument();
        if (!string.IsNullOrEmpty(last))
        {
            stringBuilder.Append(StringTable.GetString(2025)).Append(last);
        }
        startInfo.Arguments = stringBuilder.ToString();
    }

    private void ExitProcess() => Environment.Exit(0);

    /// <summary>
    /// Sliding-window launch throttle: each call moves the window to start at the current time.
    /// </summary>
    private class RestartLimiter
    {
        private const int MaxAttempts = 10;
        private const int WindowMinutes = 10;
        private readonly object syncRoot = new object();
        private DateTime lastAttempt;
        private int attemptCount;

        public RestartLimiter()
        {
            // Tick zero puts the first window far in the past, so the first call always starts a
            // fresh count.
            this.lastAttempt = new DateTime(0L);
        }

        public int AttemptCount
        {
            get
            {
                lock (this.syncRoot)
                    return this.attemptCount;
            }
        }

        public bool TryAcquire()
        {
            lock (this.syncRoot)
            {
                DateTime windowEnd = this.lastAttempt.AddMinutes(WindowMinutes);
                DateTime now = DateTime.Now;
                // Within 10 minutes of the previous attempt the count grows; after a longer gap it
                // restarts at 1.
                if (now <= windowEnd)
                    ++this.attemptCount;
                else
                    this.attemptCount = 1;
                this.lastAttempt = now;
                // Calls 1 to 9 in a close chain return true, and the tenth returns false, since 10
                // is not below MaxAttempts.
                return this.attemptCount < MaxAttempts;
            }
        }

        public void Reset()
        {
            lock (this.syncRoot)
            {
                this.attemptCount = 0;
                // After a reset the next TryAcquire sees a stale window and sets the count to 1.
                this.lastAttempt = new DateTime(0L);
            }
        }
    }
}
