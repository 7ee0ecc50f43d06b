using System.Threading.Tasks;
using log4net;

namespace SolsaTec.Badge.Plugins.Eo2suite
{
    /// <summary>
    /// Commands to the Eo2suite editor (open, save, close a file; ask whether a file is in use).
    /// Eo2suite is a host application that is not here and the source keeps neither its pipe
    /// name nor its protocol, so every command reports that it was not carried out.
    /// </summary>
    public sealed class Eo2suiteCommandPipeClient
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Eo2suiteCommandPipeClient));

        public static Eo2suiteCommandPipeClient Instance { get; } = new Eo2suiteCommandPipeClient();

        public Task<bool> OpenFile(string filePath) => NotCarried(nameof(OpenFile), filePath);

        public Task<bool> SaveFile(string filePath) => NotCarried(nameof(SaveFile), filePath);

        public Task<bool> CloseFile(string filePath) => NotCarried(nameof(CloseFile), filePath);

        public Task<bool> FileIsInUse(string filePath) => NotCarried(nameof(FileIsInUse), filePath);

        private static Task<bool> NotCarried(string command, string filePath)
        {
            Logger.Warn($"Eo2suite command {command} for {filePath} not sent: no command pipe to Eo2suite.");
            return Task.FromResult(false);
        }
    }
}
