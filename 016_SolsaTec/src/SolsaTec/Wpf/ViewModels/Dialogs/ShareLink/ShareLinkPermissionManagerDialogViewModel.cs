/*
 * Backs a dialog that edits how a shared link to a file or folder is published: who may open it,
 * expiry, password, and upload and download rights. SetUp must run first, because it stores the
 * path and the published-object record that the property setters and OnLoaded read. OnLoaded then
 * fills the target list from that record, and contacts for autocomplete load on a background task.
 * OnConfirmed writes the edited values back into the record and sends it through RemoteApi. The
 * server's answer becomes the dialog Result, and request failures are turned into error messages.
 */
using SolsaTec.Wpf.Controls;
using SolsaTec.Wpf.Controls.Dialogs;
using SolsaTec.Wpf.Extensions;
using SolsaTec.Wpf.Infrastructure.Commands;
using SolsaTec.Wpf.Infrastructure.Logging;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using SolsaTec.Wpf.Languages;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Common.WebACL;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Net.API;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Unity;

namespace SolsaTec.Wpf.ViewModels.Dialogs.ShareLink
{
    /// <summary>
    /// Also receives view load and unload callbacks. It keeps the record being edited and a
    /// cancellation source that OnClosing trips.
    /// </summary>
    internal class ShareLinkPermissionManagerDialogViewModel : DialogViewModel, IAwareViewLoadedAndUnloaded
    {
        /// <summary>
        /// Length of a generated link password. RandomStr draws each of these 6 characters from
        /// PasswordChars.
        /// </summary>
        const int PasswordLength = 6;
        /// <summary>
        /// Caps autocomplete suggestions at 10 contacts per query.
        /// </summary>
        const int MaxAutoCompleteNumber = 10;
        const string PasswordChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        DateTime _expiredTime;
        CultureInfo _currentCulture;
        ACL _acl;
        string _fileOrFolderNameToShare;
        string _accessPassword;
        bool _isExpiredTimeEnabled;
        bool _isAccessPasswordEnabled;
        bool _enableUpload;
        bool _downloadDisabled;
        bool _canShareToAnyOne;
        bool _showAnyOneComboBoxItem;
        bool _canChangeUploadPermission;
        bool _canChangeDownloadPermission;
        bool _isLoading;
        bool _canShareOutOfTeam;
        RenleniaPath _renleniaPath;
        PublishedObjectInfo _publishedObjectInfo;
        /// <summary>
        /// Cancelled in OnClosing and checked in OnGeneralException, so failures after the dialog
        /// starts closing are dropped silently.
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null until the background task in LoadAllContact assigns it. That task later replaces it
        /// with the remote list, so readers must tolerate either state.
        /// </summary>
        ContactList ContactList;

        public ShareLinkPermissionManagerDialogViewModel(IUnityContainer container) : base(container)
        {
            CurrentCulture = CultureInfo.CurrentUICulture;
            ShareTargetCollection = new ObservableCollection<ShareTarget>();
            _cancellationTokenSource = new CancellationTokenSource();
            // Blank input yields null rather than a query, and ?. also gives null while contacts
            // are still loading.
            AutoCompleteTextBoxQueryCallback = input =>
            {
                return string.IsNullOrWhiteSpace(input) ? null : ContactList?.GetContacts(input, MaxAutoCompleteNumber);
            };
            // Suggestions that are not Contact objects show as an empty string.
            ItemToTextCallback = c => c is Contact contact ? contact.Account : string.Empty;
            // Routes the autocomplete box's confirm action into AddShareTargetCommand.
            ConfirmCallback = text => AddShareTargetCommand.Invoke(text);
            // The typed account must be present and in email format. The validation result also
            // gates AddShareTargetCommand below.
            NewAccount = new RequiredValidate<string>().AddEmailFormatRule();
            OpenContactDialogCommand = new RelayCommand(() =>
            {
                // Returns early if the contact dialog is cancelled. Chosen targets are added only
                // when Contains does not already find them.
                if (!DialogHelper.ShowAddShareTargetDialog(out var selectShareTargets)) return;

                foreach (var shareTarget in selectShareTargets)
                {
                    if (!ShareTargetCollection.Contains(shareTarget)) ShareTargetCollection.Add(shareTarget);
                }
            });
            AddShareTargetCommand = new RelayCommand(() =>
            {
                var item = new ShareTarget().SetContact(NewAccount.Value);
                // Duplicates are checked only against individual accounts with the same name. A
                // group with a matching name does not block the add.
                if (ShareTargetCollection.Any(c => c.IsGroup == false && c.AccoutName == item.AccoutName))
                {
                    DialogHelper.ShowMessage(UiStringResource.PermissionManagerPart_AccountAlreadyExsitTip, null, MessageBoxButton.OK, MessageLevel.Error, false);
                    return;
                }
                ShareTargetCollection.Add(item);
                // Clearing the input after a successful add makes the command's Validate guard
                // fail until a new account is typed.
                NewAccount.Value = string.Empty;
            }, () => NewAccount.Validate());
            RemoveShareTargetCommand = new RelayCommand<ShareTarget>(item =>
             {
                 var result = ShareTargetCollection.Remove(item);
             });
            UpgradeCommand = new RelayCommand(() =>
             {
                 WebUrlHelper.OpenPricingPage();
                 TeaHelper.SendInviteLinkViewButtonAsync();
             });
            ShareInboxBannerCommand = new RelayCommand(() =>
            {
                WebUrlHelper.OpenINBOX();
                TeaHelper.SendShareLinkInboxBtnEventAsync();
            });
            // Watches IsLoading, CanShareToAnyOne and Acl, the three values CanConfirm reads, for
            // the close-with-result event.
            Make(Events.CloseDialogWithResult).Observe(() => IsLoading).Observe(() => CanShareToAnyOne).Observe(() => Acl);
        }
        CancellationToken CancellationToken => _cancellationTokenSource.Token;
        public ObservableCollection<ShareTarget> ShareTargetCollection { get; set; }

        public string FileOrFolderNameToShare
        {
            get => _fileOrFolderNameToShare;
            private set => SetProperty(ref _fileOrFolderNameToShare, value, nameof(FileOrFolderNameToShare));
        }

        public bool HasExpiredTime
        {
            get => _isExpiredTimeEnabled;
            set
            {
                // The expiry is recomputed only when SetProperty reports a change. If SetUp passes
                // the current value, ExpiredTime keeps its old value. This setter reads
                // _publishedObjectInfo, so SetUp must have assigned it.
                if (SetProperty(ref _isExpiredTimeEnabled, value))
                {
                    var expiredDate = DateTimeUtils.UnixEpochMillisToLocalTime(_publishedObjectInfo.ExpireMillsSinceEpoch);
                    // Turning expiry on reuses the stored expiry if it is still in the future,
                    // otherwise it uses now plus one day. For example, a stored expiry from
                    // yesterday becomes tomorrow at the current time. Turning it off sets the
                    // local time of epoch millis 0.
                    ExpiredTime = value ?
                        expiredDate > DateTime.Now ? expiredDate : DateTime.Now.AddDays(1) :
                        DateTimeUtils.UnixEpochMillisToLocalTime(0);
                }
            }
        }

        public DateTime ExpiredTime
        {
            get => _expiredTime;
            set => SetProperty(ref _expiredTime, value, nameof(ExpiredTime));
        }

        public CultureInfo CurrentCulture
        {
            get => _currentCulture;
            set => SetProperty(ref _currentCulture, value, nameof(CurrentCulture));
        }

        public bool PasswordProtected
        {
            get => _isAccessPasswordEnabled;
            set
            {
                if (SetProperty(ref _isAccessPasswordEnabled, value))
                {
                    // Turning protection on keeps the stored password if there is one, otherwise
                    // it generates a random 6-character one. Turning it off clears the password to
                    // an empty string.
                    Password = value ?
                        string.IsNullOrEmpty(_publishedObjectInfo.Password) ?
                        RandomStr(PasswordLength) : _publishedObjectInfo.Password : string.Empty;
                }
            }
        }

        public bool CanShareToAnyOne
        {
            get => _canShareToAnyOne;
            private set => SetProperty(ref _canShareToAnyOne, value, nameof(CanShareToAnyOne));
        }

        public bool ShowAnyOneComboBoxItem
        {
            get => _showAnyOneComboBoxItem;
            private set => SetProperty(ref _showAnyOneComboBoxItem, value, nameof(ShowAnyOneComboBoxItem));
        }

        public bool CanShareOutOfTeam
        {
            get => _canShareOutOfTeam;
            private set => SetProperty(ref _canShareOutOfTeam, value, nameof(CanShareOutOfTeam));
        }

        public ICommand OpenContactDialogCommand { get; }

        public ICommand AddShareTargetCommand { get; }

        public ICommand RemoveShareTargetCommand { get; }

        public ICommand UpgradeCommand { get; }

        public ICommand ShareInboxBannerCommand { get; }

        public RequiredValidate<string> NewAccount { get; }

        public Func<string, IEnumerable<object>> AutoCompleteTextBoxQueryCallback { get; }

        public Func<object, string> ItemToTextCallback { get; }

        public Action<string> ConfirmCallback { get; }

        public bool CanChangeUploadPermission
        {
            get => _canChangeUploadPermission;
            private set => SetProperty(ref _canChangeUploadPermission, value, nameof(CanChangeUploadPermission));
        }

        public bool CanChangeDownloadPermission
        {
            get => _canChangeDownloadPermission;
            private set => SetProperty(ref _canChangeDownloadPermission, value, nameof(CanChangeDownloadPermission));
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value, nameof(IsLoading));
        }

        public string Password
        {
            get => _accessPassword;
            set => SetProperty(ref _accessPassword, value, nameof(Password));
        }

        public bool EnableUpload
        {
            get => _enableUpload;
            set
            {
                // The upload analytics event is sent only on a change to true, not when upload is
                // switched off or set to its current value.
                if (SetProperty(ref _enableUpload, value))
                {
                    if (_enableUpload)
                    {
                        TeaHelper.SendShareLinkUploadEventAsync();
                    }
                }
            }
        }

        public bool DownloadDisabled
        {
            get => _downloadDisabled;
            set => SetProperty(ref _downloadDisabled, value, nameof(DownloadDisabled));
        }

        public ACL Acl
        {
            get => _acl;
            set => SetProperty(ref _acl, value, nameof(Acl));
        }

        /// <summary>
        /// Blocks confirming while a load or save runs, and when "anyone" access is chosen without
        /// the right to use it. SPECIFIC, for example, is always allowed once loading ends.
        /// </summary>
        public bool CanConfirm => !IsLoading && (Acl != ACL.ANYONE || CanShareToAnyOne);

        private void LoadAllContact()
        {
            // Runs off the calling thread. Any failure is only logged, which leaves autocomplete
            // with whatever list, if any, was assigned before the error.
            Task.Run(() =>
            {
                try
                {
                    // 展示磁盘中持久化的数据
                    ContactList = new ContactList();
                    // Fills the list from locally saved contacts first, so suggestions exist
                    // before the remote call returns.
                    ContactList.LoadLocalSavedContacts();
                    // 加载云端最新数据并合并保存
                    ContactList = RemoteApi.GetGroupAndContacts();
                    ContactList.LoadLocalSavedContacts();
                }
                catch (Exception e)
                {
                    Logger.Warn(nameof(LoadAllContact), e);
                }
            });
        }

        public void SetUp(RenleniaPath renleniaPath, PublishedObjectInfo publishedObjectInfo, string fileOrFolderNameToShare)
        {
            _renleniaPath = renleniaPath;
            _publishedObjectInfo = publishedObjectInfo;
            // 可指定发送给任意人：当前 PO 未禁止分享给任意人且 用户当前处于订阅状态时；
            CanShareToAnyOne = !_publishedObjectInfo.ShareOutOfTeamDisabled && User.Instance.IsPaidUser;
            // 当前 PO 未禁止分享给任意人时，显示“发送给任何人”，否则如果是免费订阅则显示但无法使用 禁用状态；
            ShowAnyOneComboBoxItem = CanShareToAnyOne || !User.Instance.IsPaidUser;
            // 是否能分享给任意人：PO 未禁止分享给任意人；
            CanShareOutOfTeam = !_publishedObjectInfo.ShareOutOfTeamDisabled;
            EnableUpload = _publishedObjectInfo.EnableUpload;
            DownloadDisabled = _publishedObjectInfo.DownloadDisabled;
            Acl = _publishedObjectInfo.ACL;
            FileOrFolderNameToShare = fileOrFolderNameToShare;
            // Assigned after _publishedObjectInfo because these setters read the stored expiry and
            // password.
            HasExpiredTime = _publishedObjectInfo.ExpireMillsSinceEpoch > 0;
            PasswordProtected = !string.IsNullOrEmpty(_publishedObjectInfo.Password);
            // Started last and not awaited, so SetUp returns before contacts are available.
            LoadAllContact();
        }
        public void OnLoaded(object view)
        {
            IsLoading = true;
            // Existing targets are loaded only for SPECIFIC access. Accounts from Aclist come
            // first, then groups, each kept as a GroupShareTarget with its id.
            if (Acl == ACL.SPECIFIC)
            {
                if (_publishedObjectInfo.Aclist != null)
                {
                    foreach (var acl in _publishedObjectInfo.Aclist)
                    {
                        ShareTarget item = new ShareTarget().SetContact(acl);
                        ShareTargetCollection.Add(item);
                    }
                }
                if (_publishedObjectInfo.Groups != null)
                {
                    foreach (var group in _publishedObjectInfo.Groups)
                    {
                        ShareTarget item = new GroupShareTarget { GroupId = group.gid }.SetContact(group.name);
                        ShareTargetCollection.Add(item);
                    }
                }
            }
            // One write-capability check on the path decides both toggles, so a user without write
            // access can change neither upload nor download rights.
            var hasWriteAccess = SandboxACL.HasWriteCap(_renleniaPath.Sandbox.SandboxACL().GetPathCaps(_renleniaPath));
            CanChangeUploadPermission = hasWriteAccess;
            CanChangeDownloadPermission = hasWriteAccess;
            IsLoading = false;
        }
        public void OnUnloaded(object view)
        {
        }

        protected override bool OnConfirmed()
        {
            IsLoading = true;
            try
            {
                if (Acl == ACL.SPECIFIC)
                {
                    // With SPECIFIC access and no targets, nothing is sent and the dialog stays
                    // open. The finally block still clears IsLoading.
                    if (!ShareTargetCollection.Any()) return false;
                    var groups = new List<Group>();
                    var aclist = new List<string>();
                    // Splits targets into groups, sent with id and name, and plain account names.
                    // The lists built here replace the record's previous Aclist and Groups.
                    foreach (var item in ShareTargetCollection)
                    {
                        if (item.IsGroup)
                        {
                            var group = (GroupShareTarget)item;
                            groups.Add(new Group(group.GroupId, group.AccoutName));
                        }
                        else
                        {
                            aclist.Add(item.AccoutName);
                        }
                    }

                    _publishedObjectInfo.Aclist = aclist;
                    _publishedObjectInfo.Groups = groups;
                }
                // ExpiredTime is local, so it goes local to UTC to epoch millis. When expiry is
                // off, 0 millis is sent.
                _publishedObjectInfo.ExpireMillsSinceEpoch = HasExpiredTime ? DateTimeUtils.UtcTimeToUnixEpochMillis(ExpiredTime.ToUniversalTime()) : 0;
                _publishedObjectInfo.EnableUpload = EnableUpload;
                _publishedObjectInfo.DownloadDisabled = DownloadDisabled;
                _publishedObjectInfo.ACL = Acl;
                _publishedObjectInfo.Password = Password;
                // The server's returned record replaces the local one, so Result and the saved
                // preference reflect what the server accepted.
                _publishedObjectInfo = RemoteApi.CreatePublishObjectForPath(_renleniaPath, _publishedObjectInfo);
            }
            catch (Exception e)
            {
                // Handled failures, already reported to the user or dropped after cancellation,
                // keep the dialog open with false. Any other exception is rethrown.
                if (OnGeneralException(e))
                {
                    return false;
                }
                throw;
            }
            finally
            {
                IsLoading = false;
            }
            // Runs only after a successful save. It stores whether the link was shared with
            // anyone, keyed as the default-tab preference.
            PropertyDAO.Save(RenleniaDb.Instance, DbConstant.TABLE_PROPERTIES, DbConstant.VAL_SHARE_ON_INVITATION_AS_DEFAULT_TAB, _publishedObjectInfo.ACL == ACL.ANYONE);
            Result = _publishedObjectInfo;
            return true;
        }
        /// <summary>
        /// Returns true when the exception was handled: either the dialog is closing, the task was
        /// cancelled, or a request or remote error was shown to the user.
        /// </summary>
        bool OnGeneralException(Exception e)
        {
            // Once OnClosing has cancelled, every exception counts as handled and no message is
            // shown.
            if (CancellationToken.IsCancellationRequested)
            {
                return true;
            }

            switch (e)
            {
                case TaskCanceledException _:
                    return true;
                case RequestException _:
                case RemoteException _:
                    OnRequestException(e);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps known server error codes to localized messages. Any other code shows the server's
        /// own detail text, and a RemoteException shows a connection failure.
        /// </summary>
        private void OnRequestException(Exception e)
        {
            string str = string.Empty;
            switch (e)
            {
                case RequestException requestException:
                    if (requestException.ErrorCode == "AUTH_FAILED")
                    {
                        str = UiStringResource.ErrorMessage_AuthFailed;
                    }
                    else if (requestException.ErrorCode == "SHARE_OUT_OF_TEAM_DISABLED")
                    {
                        str = UiStringResource.ShareLinkPermissionManagerDialog_DisableToShareToNonTeamMembers;
                    }
                    else if (requestException.ErrorCode == "NOT_FREE")
                    {
                        str = UiStringResource.ShareLinkPermissionManagerDialog_OnlyPaidUserCanAccessTheFeature;
                    }
                    else if (requestException.ErrorCode == "OPERATION_NOT_ALLOWED")
                    {
                        str = UiStringResource.ShareLinkPermissionManagerDialog_OperationNotAllowed;
                        // This code uses the rich message box and returns here, so the plain
                        // message below is not shown a second time.
                        DialogHelper.ShowRichMessage(str, null, MessageBoxButton.OK, MessageLevel.Error, false);
                        return;
                    }
                    else
                    {
                        str = requestException.DetailMsg;
                    }
                    break;
                case RemoteException _:
                    str = UiStringResource.SignInDialog_FailedToConnectServer;
                    break;
            }
            DialogHelper.ShowMessage(str, null, MessageBoxButton.OK, MessageLevel.Error, false);
        }

        /// <summary>
        /// Cancelling first means a request failure that arrives afterwards is swallowed by
        /// OnGeneralException.
        /// </summary>
        protected override bool OnClosing()
        {
            _cancellationTokenSource.Cancel();
            return true;
        }

        /// <summary>
        /// Uses a cryptographic random source, with four fresh bytes per character.
        /// </summary>
        static string RandomStr(int length)
        {
            var sb = new System.Text.StringBuilder();
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                var buffer = new byte[4];
                // The pre-decrement runs the body exactly length times, so length 6 gives six
                // characters.
                while (--length >= 0)
                {
                    rng.GetBytes(buffer);
                    // Reduces the 32-bit value modulo the 62-character alphabet. For example, 130
                    // % 62 = 6, which picks the character '6'.
                    var index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)PasswordChars.Length);
                    sb.Append(PasswordChars[index]);
                }
            }

            return sb.ToString();
        }
    }
}
