namespace App.Resources
{
    /// <summary>
    /// 016's name for <see cref="Downstream.ProgressStream"/> (017_SolsaTec/src/ProgressStream.cs):
    /// reports each read's byte count to the callback; ProgressReportingFilter (App/Resources/SandboxDirectoryEnsurer.cs)
    /// wraps the upload stream with it.
    /// </summary>
    internal class ProgressReportingStream : Downstream.ProgressStream
    {
        public ProgressReportingStream(System.IO.Stream inner, System.Action<long> progress) : base(inner, progress)
        {
        }
    }
}
