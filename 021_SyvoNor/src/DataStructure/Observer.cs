namespace SyvoNor.DataStructure
{
    /// <summary>
    /// A step that sees each item passing through a pipeline and returns the item to pass on.
    /// </summary>
    public interface Observer<T>
    {
        T Process(T item);
    }
}
