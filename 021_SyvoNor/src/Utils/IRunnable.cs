namespace SyvoNor.Utils
{
    /// <summary>
    /// A unit of work handed to an executor.
    /// </summary>
    public interface IRunnable
    {
        void Run();
    }
}
