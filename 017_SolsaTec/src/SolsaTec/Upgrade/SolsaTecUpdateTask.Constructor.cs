namespace SolsaTec.Upgrade
{
    public partial class SolsaTecUpdateTask
    {
        /// <summary>The client's own update; <paramref name="updaterPath"/> is the updater program that installs the package.</summary>
        public SolsaTecUpdateTask(string updaterPath) : base("SolsaTec Update")
        {
            _updaterPath = updaterPath;
        }
    }
}
