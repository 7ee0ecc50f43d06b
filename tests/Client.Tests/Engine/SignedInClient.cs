using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using App.Resources;
using Downstream;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;

namespace Client.Tests.Engine
{
    /// <summary>
    /// The state a signed-in client has, against the server stand-in (stubs/Server) started here on a
    /// free port: the account signed in through ApiEndpoints, the session, and the account's sync folder
    /// bound to a local folder. The client reads the session identity and each sync folder's settings
    /// through PropertyDAO, whose SQL is a hidden string (README); those constructors are therefore run
    /// up to that read and given what sign-in stores (user, machine, token), and the plain-SQL tables
    /// are made as the databases make them.
    /// </summary>
    internal sealed class SignedInClient
    {
        public const string User = "engine-test@renlenia.example";
        private const string Password = "engine-password";

        private static readonly Lazy<SignedInClient> current = new Lazy<SignedInClient>(() => new SignedInClient());

        public NSSandboxContext Context { get; }
        public string Root => Context.Name.LocalAbsPath;

        private readonly EpServerInfo host;

        public static SignedInClient Current => current.Value;

        /// <summary>Points both endpoint managers (016 requests, 017 requests) at this stand-in.</summary>
        public void UseServer()
        {
            var site = "http://" + host.HostName + "/";
            EndPointManager.Instance.SelectPair(new ServerEndpoints(host, host, site));
            ProxyEndpoints.Instance.UseEndPoint(new ServerEndpoint(host, host, site + StringPool.GetString(48275)));
        }

        private SignedInClient()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The stand-in's own Main on a background thread: it ends with the test run.
            var main = Assembly.LoadFrom(ServerExe()).EntryPoint;
            new Thread(() => main.Invoke(null, new object[] { new[] { "--port=" + port, "--user=" + User, "--password=" + Password } }))
            {
                IsBackground = true
            }.Start();
            WaitForPort(port);

            SignedInUsers.Instance.SwitchActiveAccount(User);
            // The next request opens the database file of this account.
            RenleniaDb.Instance.Close();
            Directory.CreateDirectory(Path.GetDirectoryName(UserDataPathHelper.RENLENIA_DB_FILE));
            host = new EpServerInfo("127.0.0.1:" + port, "http://");
            UseServer();

            var login = AccountApi.Login(User, Password, null);
            var session = Partly<UserSession>();
            Set(typeof(RuntimeContext), session, "userName", User);
            Set(typeof(RuntimeContext), session, "machineName", "engine-test-machine");
            Set(typeof(RuntimeContext), session, "sessionToken", login.token);
            Set(typeof(RuntimeContext), null, "instance", new Lazy<RuntimeContext>(() => session));
            // The older session (App.Resources.SyncSession, read by the download writer) likewise,
            // with an empty traffic history as TrafficMonitor starts with when none is stored.
            var traffic = Partly<TrafficMonitor>();
            Set(typeof(TrafficMonitor), traffic, "history", Activator.CreateInstance(typeof(TrafficMonitor).GetNestedType("TrafficHistory", BindingFlags.NonPublic), true));
            var older = Partly<SyncSession>();
            Set(typeof(SyncSession), older, "trafficMonitor", traffic);
            Set(typeof(SyncSession), null, "instance", new Lazy<SyncSession>(() => older));

            // The account's sync folder as GetUserInfo reads it (GetUserInfo itself then stores the
            // nickname and folder list through PropertyDAO).
            var request = SolsaTec.Connection.RenleniaRequest.MakeGetUserInfoRequest(false, RenleniaRequestHelper.GetAuthorizationHeader());
            SandboxInfo info;
            using (var response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                info = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserInfoBean>(response).sandboxes[0];
            }
            var local = Path.Combine(Client.Tests.Core.TestHome.Root, "Bound");
            Directory.CreateDirectory(local);
            var sandbox = new NSSandbox(info.SandboxId, info.SandboxMagic, local);
            // The tables RenleniaDb, EventDb and NSSandboxDAO.InitSandbox make after their
            // hidden-SQL property tables.
            LockedFileDAO.CreateSchema();
            EventDAO.CreateSchema();
            RenleniaDb.Instance.ExecuteSQLNonQuery(RenleniaObjectDAO.CreateObjectTableOp(NSSandboxDAO.GetObjectTableName(sandbox)));
            Context = Partly<NSSandboxContext>(sandbox);
            Context.SetInfo(info);
            Downstream.SandboxRegistry.SandboxRegistry.Instance.AddContext(Context);
        }

        /// <summary>The object with its field initialisers and constructor run up to the hidden-SQL read.</summary>
        private static T Partly<T>(params object[] args)
        {
            var obj = FormatterServices.GetUninitializedObject(typeof(T));
            var ctor = typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)[0];
            try
            {
                ctor.Invoke(obj, args);
            }
            catch (TargetInvocationException)
            {
            }
            return (T)obj;
        }

        private static void Set(Type type, object target, string field, object value)
        {
            type.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>stubs/Server's Server.exe built beside this test project (same bin folder name).</summary>
        private static string ServerExe()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var bin = dir.Parent.Parent.Name;
            var repo = dir.Parent.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(repo, "stubs", "Server", bin, "Debug", "net48", "Server.exe");
        }

        private static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("server stand-in did not start");
        }
    }
}
