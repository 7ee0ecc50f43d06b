/*
 * Two account tiers; FreeUser is value zero, so an unset UserType reads as FreeUser.
 */
using SolsaTec.Wpf.Infrastructure;
using SolsaTec.Wpf.Helpers;
using Prism.Navigation;
using Prism.Services.Dialogs;
using SolsaTec.Wpf.ViewModels.Dialogs;
using Vanara.Extensions;
using Humanizer;

namespace SolsaTec.Wpf.ViewModels.Settings {
    public enum UserType {
        FreeUser,
        PaidUser
    }
}
