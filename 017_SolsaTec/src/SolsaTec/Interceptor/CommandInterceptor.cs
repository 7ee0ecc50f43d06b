namespace SolsaTec.Interceptor
{
    /// <summary>
    /// One step of an <c>InterceptorChain</c>: gives back the command to pass on (possibly changed),
    /// or a null command with the context that says why it was dropped.
    /// </summary>
    public interface CommandInterceptor<T> where T : class
    {
        (T command, DiscardContext ctx) Process(T command);
    }
}
