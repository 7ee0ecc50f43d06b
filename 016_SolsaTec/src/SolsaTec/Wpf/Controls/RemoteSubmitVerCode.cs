/*
 * Carries the settings for a verification-code step: its type, a message, async confirm and resend
 * callbacks, and the region and view to navigate back to.
 */
using System;
using System.Threading.Tasks;
using SolsaTec.Wpf.ViewModels.Authentication;

namespace SolsaTec.Wpf.Controls;

internal class RemoteSubmitVerCode
{
    public VerificationType VerificationType { get; set; }

    public string Message { get; set; }

    public Func<string, RequiredValidateGroup, Task> ConfirmCallback { get; set; }

    public Func<Task> SendVerificationCodeCallback { get; set; }

    public (string GoBackNavigationRegionName, string GoBackNavigationViewName) GoBackNavigationInfo { get; set; }
}
