/*
 * Declares Process, which takes a class-typed command and returns that same type.
 */
namespace SolsaTec.Interceptor
{
    interface IInterceptor<T> where T : class
    {
        T Process(T command);
    }
}
