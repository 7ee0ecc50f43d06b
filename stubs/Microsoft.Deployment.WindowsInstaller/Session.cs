// Stand-in for the WiX DTF custom-action API: the Windows Installer host is not here.
// A Session holds the properties the installer hands to a custom action and collects its log.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        UserExit,
        Failure,
        Suspend,
        SkipRemainingActions,
        NotExecuted
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly IDictionary<string, string> properties = new Dictionary<string, string>();

        public List<string> LogLines { get; } = new List<string>();

        public string this[string property]
        {
            get => properties.TryGetValue(property, out var value) ? value : string.Empty;
            set => properties[property] = value;
        }

        public void Log(string msg) => LogLines.Add(msg);

        public void Log(string format, params object[] args) => LogLines.Add(string.Format(format, args));
    }
}
