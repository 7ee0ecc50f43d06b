using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Client.Tests.Core
{
    /// <summary>
    /// Before any test runs, the client's per-user data folder (under the application-data folder)
    /// is moved to a new temporary folder, so the tests neither read nor leave data of this machine.
    /// </summary>
    internal static class TestHome
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }
    }

    /// <summary>
    /// Tests that change the client's process-wide state (the signed-in account, the server endpoint)
    /// run alone, and put back what they changed.
    /// </summary>
    [Xunit.CollectionDefinition(Name, DisableParallelization = true)]
    public class ClientState
    {
        public const string Name = "client state";
    }
}
