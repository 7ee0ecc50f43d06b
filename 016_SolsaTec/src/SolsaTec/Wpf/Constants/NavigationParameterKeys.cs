/*
 * Names the keys used to pass navigation parameters between views.
 */
namespace SolsaTec.Wpf.Constants
{
    public static class NavigationParameterKeys
    {
        public const string From = nameof(From);
        public const string FromSignUpProcess = nameof(FromSignUpProcess);
    }
}
