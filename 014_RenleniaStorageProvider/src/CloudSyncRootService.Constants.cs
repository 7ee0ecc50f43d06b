using System.Reflection;

namespace Renlenia.StorageProvider;

public partial class CloudSyncRootService
{
    /// <summary>The shell resource DLL (in %ProgramData%\Renlenia) whose first icon a sync root shows.</summary>
    private const string RESOURCE_DLL = "RenleniaShell.dll";

    /// <summary>
    /// The helper program (beside this library) that GenerateAndStartUnpinExe starts with a source
    /// made from the embedded template "kill-explorer.cs"; neither is in the tree, so that step only
    /// logs its failure.
    /// </summary>
    private const string TOOL_NAME = "RenleniaShellTool.exe";

    /// <summary>The placeholders of the template that get the sync root id and the namespace mark.</summary>
    private const string ACCOUNT_SYNCROOT_ID = "%ACCOUNT_SYNCROOT_ID%";
    private const string NAMESPACE_MARK = "%NAMESPACE_MARK%";

    /// <summary>The install folder's program that removes a sync root's CLSID entries with elevation.</summary>
    private const string WACTH_RENLENIA_IN_EXPLORER_TOOL = "RenleniaExplorerWatch.exe";

    /// <summary>The version a sync root is registered with: this library's version.</summary>
    private static readonly string APP_VERSION = typeof(CloudSyncRootService).Assembly.GetName().Version.ToString();
}
