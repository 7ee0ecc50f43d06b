// Stand-in for the remaining Windows Runtime types the client uses: MSIX package lookup
// (Windows.Management.Deployment), app capability checks
// (Windows.Security.Authorization.AppCapabilityAccess) and the toast type of Windows.UI.Notifications.
// This machine has no MSIX packages and no capability prompts.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public string Name { get; internal set; }

        public string PublisherId { get; internal set; }

        public PackageVersion Version { get; internal set; }
    }

    public sealed class Package
    {
        public PackageId Id { get; internal set; }
    }
}

namespace Windows.Management.Deployment
{
    public sealed class PackageManager
    {
        /// <summary>The installed packages of the user: none are installed here.</summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return new List<Package>();
        }
    }
}

namespace Windows.Security.Authorization.AppCapabilityAccess
{
    public enum AppCapabilityAccessStatus
    {
        DeniedBySystem = 0,
        NotDeclaredByApp = 1,
        DeniedByUser = 2,
        UserPromptRequired = 3,
        Allowed = 4
    }

    /// <summary>
    /// A desktop (unpackaged) program is not limited by capabilities, so access is allowed.
    /// </summary>
    public sealed class AppCapability
    {
        private AppCapability(string capabilityName)
        {
            CapabilityName = capabilityName;
        }

        public string CapabilityName { get; }

        public static AppCapability Create(string capabilityName)
        {
            return new AppCapability(capabilityName);
        }

        public AppCapabilityAccessStatus CheckAccess()
        {
            return AppCapabilityAccessStatus.Allowed;
        }

        public IAsyncOperation<AppCapabilityAccessStatus> RequestAccessAsync()
        {
            return new TaskAsyncOperation<AppCapabilityAccessStatus>(Task.FromResult(CheckAccess()));
        }
    }
}

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public string Tag { get; set; }

        public string Group { get; set; }
    }
}
