/*
 * Four verification methods; internal, so visible only inside this assembly.
 */
namespace SolsaTec.Wpf.ViewModels.Authentication {
    internal enum VerificationType {
        SMS,
        GoogleTwoFactor,
        WeChat,
        Email
    }
}
