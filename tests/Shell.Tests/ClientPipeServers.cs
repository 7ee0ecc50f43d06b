using System;
using System.IO;
using System.Reflection;
using System.Threading;
using SyvoNor.NamedPipe;

namespace Shell.Tests
{
    /// <summary>
    /// The running client's own pipe servers (SolsaTec.exe), created and started as the client does:
    /// SyncThread (new ShellExtensionPipeServer, Start), RenleniaGUI.StartUpdatePipeServer
    /// (new SecondaryPipeServer().Start()) and RenleniaGUI.InitFinished (new ContextMenuPipeServer(this), Start).
    /// </summary>
    internal static class ClientPipeServers
    {
        private static readonly Assembly Client = typeof(SolsaTec.Common.SandboxInfo).Assembly;

        static ClientPipeServers()
        {
            // The client's data lives under a fresh home; one account is signed in, as after sign-in.
            var home = Path.Combine(Path.GetTempPath(), "shell-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            SolsaTec.Common.SignedInUsers.Instance.SwitchActiveAccount("shell-test@example.invalid");
            Directory.CreateDirectory(Path.GetDirectoryName(SolsaTec.Helpers.UserDataPathHelper.RENLENIA_DB_FILE));
        }

        public static readonly Lazy<AbstractNamedPipeServer> Overlay =
            new Lazy<AbstractNamedPipeServer>(() => Started("Downstream.ShellExtensionPipeServer"));

        public static readonly Lazy<AbstractNamedPipeServer> NamespaceExt =
            new Lazy<AbstractNamedPipeServer>(() => Started("App.Resources.SecondaryPipeServer"));

        public static readonly Lazy<AbstractNamedPipeServer> ContextMenu =
            new Lazy<AbstractNamedPipeServer>(() => Started("App.Resources.ContextMenuPipeServer", new object[] { null }));

        public static AbstractNamedPipeServer Started(string typeName, object[] args = null, Action<AbstractNamedPipeServer> beforeStart = null)
        {
            var server = (AbstractNamedPipeServer)Activator.CreateInstance(Client.GetType(typeName, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            beforeStart?.Invoke(server);
            try
            {
                server.Start();
            }
            catch (DllNotFoundException)
            {
                // ShellExtensionPipeServer.Start asks the shell (shell32) to refresh after listening.
            }
            Thread.Sleep(200);
            return server;
        }
    }
}
