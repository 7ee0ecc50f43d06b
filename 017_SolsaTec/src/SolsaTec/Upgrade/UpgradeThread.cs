/*
 * Keeps a set of named update tasks and runs a background thread that asks the server for the
 * latest version list and hands each task the entry whose OperationSystem matches its name. Tasks
 * are registered with Add or AddRange and stored by name. Each task type gets one AsyncLocker,
 * which is used both by the periodic loop and by Execute, the on-demand path that runs a single
 * task on the thread pool and reports through one-shot callbacks. Wakeup cuts the loop's wait
 * short. Before the loop starts, the thread may exit early or install .NET Framework 4.6.2
 * instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Downstream;
using log4net;
using SolsaTec.Wpf.Infrastructure;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Upgrade
{
    public class UpgradeThread
    {
        /// <summary>
        /// Created once in the constructor; a Thread can only be started once, so a second call to
        /// either BeginCheckForUpgrade throws ThreadStateException.
        /// </summary>
        private readonly Thread _currentThread;
        /// <summary>
        /// An auto-reset event: Set releases one wait and then clears itself, and a Set made while
        /// the loop is busy is kept, so the next wait returns at once.
        /// </summary>
        private readonly AutoResetEvent _wakeUpWaitHandle;

        /// <summary>
        /// Holds one locker per concrete task type, created on first use by GetAsyncLocker and
        /// shared by Check and Execute.
        /// </summary>
        private readonly ConcurrentDictionary<Type, AsyncLocker> _asyncLockers =
            new ConcurrentDictionary<Type, AsyncLocker>();

        /// <summary>
        /// Keys are task names compared case-sensitively, while FindTask matches names ignoring
        /// case.
        /// </summary>
        private readonly ConcurrentDictionary<string, UpdateTaskBase> _tasks
            = new ConcurrentDictionary<string, UpdateTaskBase>();

        public UpgradeThread()
        {
            _currentThread = new Thread(Check)
            {
                IsBackground = true,
                Name = StringPool.GetString(2753)
            };
            _wakeUpWaitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// This is the wait after a round that succeeded or failed with a request or server error;
        /// remote errors wait four minutes instead.
        /// </summary>
        static readonly TimeSpan INTERVAL = TimeSpan.FromHours(4);
        /// <summary>
        /// Read once from the executing assembly when the type is initialized.
        /// </summary>
        public static readonly Version CURRENT_VERSION = Assembly.GetExecutingAssembly().GetName().Version;

        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(UpgradeThread));

        public void BeginCheckForUpgrade()
        {
            _currentThread.Start();
        }

        /// <summary>
        /// The tray form's start: with checkNetFx false (a start after an upgrade) the loop skips
        /// the .NET framework step.
        /// </summary>
        public void BeginCheckForUpgrade(bool checkNetFx)
        {
            // This flag must be set before the thread starts, because Check reads it once, at its
            // beginning.
            _checkNetFx = checkNetFx;
            BeginCheckForUpgrade();
        }

        /// <summary>
        /// The default is true, so the parameterless start does run the framework check.
        /// </summary>
        private bool _checkNetFx = true;

        public void Execute<T>(string name = null, Action onCompleted = null, Action onError = null) where T : UpdateTaskBase
        {
            // With a null name, FindTask uses SingleOrDefault, which throws
            // InvalidOperationException when more than one task of exactly type T is registered.
            // When no task matches, the method returns and neither callback runs.
            var task = FindTask<T>(name);
            if (task == null)
            {
                return;
            }

            // Both handlers are declared as null first so each lambda can refer to the other;
            // whichever fires first removes both, so repeated Execute calls do not pile up
            // handlers on the task.
            Action handleCompleted = null;
            Action handleError = null;
            handleCompleted = () =>
            {
                task.Completed -= handleCompleted;
                task.Error -= handleError;
                onCompleted?.Invoke();
            };
            handleError = () =>
            {
                task.Completed -= handleCompleted;
                task.Error -= handleError;
                onError?.Invoke();
            };

            task.Completed += handleCompleted;
            task.Error += handleError;

            // Each call fetches a fresh version list rather than reusing the loop's. The three
            // expected exception types report through handleError; any other exception is not
            // caught in this lambda.
            GetAsyncLocker(typeof(T)).Await(() => Task.Run(() =>
            {
                try
                {
                    var latestVersions = GetLatestVersions();
                    UpdateTask(task, latestVersions);
                }
                catch (RemoteException ex)
                {
                    _logger.Info(StringPool.GetString(2413), ex);
                    handleError();
                }
                catch (RequestException ex)
                {
                    _logger.Warn(StringPool.GetString(2545), ex);
                    handleError();
                }
                catch (ServerException ex)
                {
                    _logger.Warn(StringPool.GetString(2580), ex);
                    handleError();
                }
            }), true);
        }

        private T FindTask<T>(string taskName) where T : UpdateTaskBase
        {
            return FindTask(typeof(T), taskName) as T;
        }

        private UpdateTaskBase FindTask(Type taskType, string taskName)
        {
            // Matches the exact runtime type, so a subclass of taskType is not found here;
            // Where<T> differs, because OfType includes subclasses.
            var tasks = _tasks.Values.Where(task => task.GetType() == taskType).ToArray();
            if (taskName == null)
            {
                return tasks.SingleOrDefault();
            }

            return tasks.FirstOrDefault(task => task.Name.Equals(taskName, StringComparison.InvariantCultureIgnoreCase));
        }

        public void Add(UpdateTaskBase task)
        {
            Preconditions.CheckNotNull(task);
            // Duplicates are judged by type and name: a second task of the same type named "WIN"
            // after "Win" is skipped, but a task of another type with an equal key replaces the
            // stored one.
            if (FindTask(task.GetType(), task.Name) == null)
            {
                _tasks[task.Name] = task;
            }
        }

        public void AddRange(IEnumerable<UpdateTaskBase> tasks)
        {
            Preconditions.CheckNotNull(tasks);
            foreach (var task in tasks)
            {
                Add(task);
            }
        }

        public IEnumerable<T> Where<T>(Func<T, bool> predict = null) where T : UpdateTaskBase
        {
            if (predict != null)
            {
                return _tasks.Values.OfType<T>().Where(predict);
            }

            return _tasks.Values.OfType<T>();
        }

        private void Check()
        {
            // When feature flags are disabled and no proxy endpoint is configured, the method
            // returns and the thread ends without any check.
            if (FeatureFlags.IsDisabled)
            {
                if (!ProxyEndpoints.Current.IsConfigured)
                {
                    return;
                }
            }

            // If .NET 4.6.2 or later is missing, it is downloaded and installed, and the method
            // returns without ever entering the loop on this thread.
            if (_checkNetFx && !DotNetVersionUtil.IsNet462OrLaterInstalled())
            {
                var netFxUpgrader = new NetFxUpgrader(WebUrlHelper.GetWebSiteRootURL());
                netFxUpgrader.DownloadAndInstall(NetFxUpgradeTarget.NET462);
                return;
            }

            while (true)
            {
                var remoteFailed = false;
                try
                {
                    var latestVersions = GetLatestVersions();
                    GrowthBookContext.Instance.RefreshFeatures();
                    // ToList takes a snapshot, so tasks added during a round wait until the next
                    // one. A failed version fetch skips every task for that round.
                    _tasks.Values.ToList().ForEach(task =>
                        GetAsyncLocker(task.GetType()).Await(() => UpdateTask(task, latestVersions), true));
                }
                catch (RemoteException ex)
                {
                    remoteFailed = true;
                    _logger.Info(StringPool.GetString(2413), ex);
                }
                catch (RequestException ex)
                {
                    _logger.Warn(StringPool.GetString(2545), ex);
                }
                catch (ServerException ex)
                {
                    _logger.Warn(StringPool.GetString(2580), ex);
                }

                // Waits four minutes after a RemoteException and four hours otherwise, and Wakeup
                // can end the wait early; exception types other than these three are not caught in
                // the loop.
                _wakeUpWaitHandle.WaitOne(remoteFailed ? TimeSpan.FromMinutes(4) : INTERVAL);
            }
        }

        public void Wakeup()
        {
            _wakeUpWaitHandle.Set();
        }

        /// <summary>
        /// Uses the first version entry whose OperationSystem equals the task name, ignoring case;
        /// when there is none, the task's Update is not called.
        /// </summary>
        private void UpdateTask<T>(T task, IEnumerable<LatestVersionInfo> latestVersions) where T : UpdateTaskBase
        {
            var latestVersion = latestVersions.FirstOrDefault(info =>
                info.OperationSystem.Equals(task.Name, StringComparison.InvariantCultureIgnoreCase));
            if (latestVersion != null)
            {
                // Uses the app temp folder under user data once a user session is initialized, and
                // the system temp path before that.
                var tempPath = UserSession.IsInited ? UserDataPathHelper.PATH_APP_TEMP : Pri.LongPath.Path.GetTempPath();
                task.Update(latestVersion, tempPath);
            }
        }

        /// <summary>
        /// Creates the locker lazily the first time a type is requested, then returns the stored
        /// instance.
        /// </summary>
        private AsyncLocker GetAsyncLocker(Type taskType)
        {
            if (!_asyncLockers.ContainsKey(taskType))
            {
                _asyncLockers[taskType] = new AsyncLocker();
            }

            return _asyncLockers[taskType];
        }

        private IEnumerable<LatestVersionInfo> GetLatestVersions()
        {
            var request = RenleniaRequest.MakeGetLatestRenleniaVersionRequest();
            _logger.Info(StringPool.GetString(2613) + request?.ToString());
            using (var response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                // Any status other than 200 becomes a ServerException, which both callers catch
                // and log.
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    throw new ServerException(StringPool.GetString(2704) + response.StatusCode.ToString());
                }

                // The list is fully deserialized before the using block disposes the response.
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<List<LatestVersionInfo>>(response);
            }
        }
    }
}
