/*
 * Two view models, one for free and one for paid accounts, turn the metering data held by a shared
 * AccountViewModel into display strings for a settings page. Each constructor stores that view
 * model and then declares dependency chains with Make/Observe: a local metering property follows
 * AccountViewModel.UserMetering only while the account type matches, and every displayed property
 * is then chained off that local property. Byte counts are formatted with Humanizer's Bytes(), and
 * remaining times in milliseconds become calendar dates in the current culture's long date format.
 */
using System;
using System.Windows.Input;
using Humanizer;
using SolsaTec.Helpers;
using SolsaTec.Wpf.Extensions;
using SolsaTec.Wpf.Infrastructure.PropertyObservers;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using Unity;
using SolsaTec.Wpf.Infrastructure.Commands;

namespace SolsaTec.Wpf.ViewModels.Settings
{
    /// <summary>
    /// Base for both account views; it supplies only the user name fields, which come from
    /// AccountUpdater rather than from the metering data.
    /// </summary>
    public abstract class AccountInfoBase : ViewModelBase
    {
        protected AccountInfoBase(IUnityContainer container) : base(container)
        {
        }

        /// <summary>
        /// AccountUpdater.Instance.GetUser() is called on every read, so each access reflects the
        /// current user without any caching here.
        /// </summary>
        public string Username => AccountUpdater.Instance.GetUser().UserName;
        public string Nickname => AccountUpdater.Instance.GetUser().NickName;
    }

    class AccountFreeInfo : AccountInfoBase
    {
        public AccountFreeInfo(IUnityContainer unityContainer, AccountViewModel viewModel) : base(unityContainer)
        {
            OpenTrafficPolicyCommand = new RelayCommand(() => WebUrlHelper.OpenTrafficRulesPage());
            OpenPayLinkCommand = new RelayCommand(() => WebUrlHelper.OpenPricingPage());
            AccountViewModel = viewModel;

            // The When condition limits this chain to free users, so metering changes made while a
            // paid account is active are not passed on through UserMetering.
            Make(nameof(UserMetering)).Observe(() => AccountViewModel.UserMetering)
                                      .When(() => AccountViewModel.UserType == UserType.FreeUser);

            // The remaining chains all depend on UserMetering, so one metering change reaches
            // every displayed field, including the user names.
            Make(nameof(Username)).Observe(() => UserMetering);
            Make(nameof(Nickname)).Observe(() => UserMetering);

            Make(nameof(UploadUsedSummary)).Observe(() => UserMetering);
            Make(nameof(UploadUsedQuota)).Observe(() => UserMetering);
            Make(nameof(UploadTotalQuota)).Observe(() => UserMetering);

            Make(nameof(DownloadUsedSummary)).Observe(() => UserMetering);
            Make(nameof(DownloadUsedQuota)).Observe(() => UserMetering);
            Make(nameof(DownloadTotalQuota)).Observe(() => UserMetering);

            Make(nameof(ResetRemainingDays)).Observe(() => UserMetering);
        }

        public UserMeteringBean UserMetering => AccountViewModel.UserMetering;

        public string UploadUsedSummary => $"{UploadUsedQuota.Bytes()} / {UploadTotalQuota.Bytes()}";

        public long UploadUsedQuota => (UserMetering?.UsedUpRate).NonNullOrDefault();

        /// <summary>
        /// The total is used plus free, e.g. 300 used and 700 free bytes give a total of 1000 and a
        /// summary of 300 over 1000.
        /// </summary>
        public long UploadTotalQuota => (UserMetering?.UsedUpRate).NonNullOrDefault() + (UserMetering?.FreeUpRate).NonNullOrDefault();

        public string DownloadUsedSummary => $"{DownloadUsedQuota.Bytes()} / {DownloadTotalQuota.Bytes()}";

        public long DownloadUsedQuota => (UserMetering?.UsedDownRate).NonNullOrDefault();

        public long DownloadTotalQuota => (UserMetering?.UsedDownRate).NonNullOrDefault() + (UserMetering?.FreeDownRate).NonNullOrDefault();

        public string ResetRemainingDays
        {
            get
            {
                // A RateResetLeftMills value of 86,400,000 gives one day, so the result is
                // tomorrow's date rather than a count of days.
                var timespan = TimeSpan.FromMilliseconds((UserMetering?.RateResetLeftMills).NonNullOrDefault());
                var dateTime = DateTime.Now.Add(timespan);
                // The current culture's long date pattern supplies the localized year, month and
                // day parts.
                return dateTime.ToString("D");
            }
        }

        public ICommand OpenTrafficPolicyCommand { get; }
        public ICommand OpenPayLinkCommand { get; }
        public AccountViewModel AccountViewModel { get; }

    }

    /// <summary>
    /// Mirrors the free view but reads storage size and account expiry instead of upload and
    /// download traffic.
    /// </summary>
    class AccountPaidInfo : AccountInfoBase
    {
        public AccountPaidInfo(IUnityContainer unityContainer, AccountViewModel viewModel) : base(unityContainer)
        {
            OpenRechargeLinkCommand = new RelayCommand(() => WebUrlHelper.OpenPricingPage());
            AccountViewModel = viewModel;

            // Applies only while the account is a paid user, matching the free view's rule.
            Make(nameof(UserInfo)).Observe(() => AccountViewModel.UserMetering)
                                  .When(() => AccountViewModel.UserType == UserType.PaidUser);

            Make(nameof(Username)).Observe(() => UserInfo);
            Make(nameof(Nickname)).Observe(() => UserInfo);

            Make(nameof(ExpirationTime)).Observe(() => UserInfo);
            Make(nameof(UsedQuota)).Observe(() => UserInfo);
            Make(nameof(TotalQuota)).Observe(() => UserInfo);

            // UsedSummary is chained to the two quota properties rather than straight to UserInfo,
            // so it follows both of them.
            Make(nameof(UsedSummary)).Observe(() => UsedQuota)
                                     .Observe(() => TotalQuota);
        }

        public UserMeteringBean UserInfo => AccountViewModel.UserMetering;

        public string ExpirationTime => GetExpirationTimeString();

        public long UsedQuota => (UserInfo?.UsedStorageSize).NonNullOrDefault();
        public long TotalQuota => (UserInfo?.TotalStorageSize).NonNullOrDefault();

        public string UsedSummary => $"{UsedQuota.Bytes()} / {TotalQuota.Bytes()}";

        public ICommand OpenRechargeLinkCommand { get; }
        public AccountViewModel AccountViewModel { get; }

        #region Private Methods
        private string GetExpirationTimeString()
        {
            var countdownTime = TimeSpan.FromMilliseconds((UserInfo?.AccountExpireLeftTime).NonNullOrDefault());

            // More than 7300 days left is shown as undated; this check comes first, so very large
            // values never reach the date formatting.
            if (countdownTime > TimeSpan.FromDays(365 * 20))
            {
                return Localization.Localization.UNDATED;
            }

            // Zero or negative time left counts as already expired; any other value becomes the
            // date reached by adding it to the current time.
            if (countdownTime.Ticks <= 0)
            {
                return Localization.Localization.ALREADY_EXPIRED;
            }

            var dateTime = DateTime.Now.Add(countdownTime);
            return dateTime.ToString("D");
        }

        #endregion
    }
}
