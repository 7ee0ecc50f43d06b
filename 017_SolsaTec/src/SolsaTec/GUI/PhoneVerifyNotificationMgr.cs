/*
 * Decides when to nudge a user who has not finished phone verification, and shows the nudge.
 * PopupNotification is the entry point. It first calls CheckNotificationStatus, which checks the
 * shell's do-not-disturb state, a stored registration time, a setup flag, the last popup time and
 * a popup counter. It then calls ProduceNotificationType, which fetches user info from the server
 * to choose a WeChat-binding or phone-verification prompt, and it stores the popup time only after
 * a prompt is dispatched. All state lives in the property store behind PropertyDAO; the TrySave
 * and TryGetValue helpers turn failures into a false result.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Windows.Forms;
using log4net;
using Renlenia.Common.DAO;
using Downstream;

namespace SolsaTec.GUI
{
    public partial class PhoneVerifyNotificationMgr
    {
        /// <summary>
        /// Stored times keep only minutes, so each elapsed-day comparison below uses times with the
        /// seconds dropped.
        /// </summary>
        private const string NextShowTimeFormat = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Only these keys pass IsValidKeyName, so the DateTime save and read overloads refuse any
        /// other key and return false.
        /// </summary>
        private readonly List<string> _userNotificationKeys =
            new List<string>
            {
                Keys.LAST_POPUP_WECHAT_NOTIFICATION,
                Keys.LAST_VALID_REGISTRATION
            };

        private static readonly ILog Log =
            LogManager.GetLogger(typeof(PhoneVerifyNotificationMgr));

        /// <summary>
        /// Overwritten by every ProduceNotificationType call with the latest user info from the
        /// server.
        /// </summary>
        private UserInfoBean cachedUserInfo;

        // 1st time popup 3 days after register, 2nd time 5-day, 3rd 7-day, and 30-day later
        private static readonly int[] NotificationLastingDays = { 3, 5, 7, 30 };

        #region 1. Check Notification Status

        /// <summary>
        /// Returns true when a prompt is due, and writes state along the way. The very first call
        /// only records the registration time. The popup counter is advanced here, before the
        /// notification type is chosen, so a round that later yields None still uses up an interval
        /// step.
        /// </summary>
        private bool CheckNotificationStatus()
        {
            if (!ShellHelper.IsOkToSendUserNotification())
            {
                Log.Info("用户当前在线状态免打扰，取消发布提示");
                return false;
            }

            // A registration time that is missing or unparseable is treated as a first run.
            if (!TryGetValue(Keys.LAST_VALID_REGISTRATION,
                    out DateTime lastValidRegistrationTime))
            {
                var save1 = TrySave(Keys.LAST_VALID_REGISTRATION, DateTime.Now);
                // The bool value resolves to the generic static TrySave. The DateTime save above
                // resolves to the key-checked instance overload, because C# prefers a non-generic
                // method when both match.
                var save = TrySave(Keys.IS_PHONE_VERIFY_SETUP_FINISHED, false);
                // Registration time has just been recorded, no need to prompt user.
                return false;
            }

            var getIsPhoneVerifySetupFinished = TryGetValue(
                Keys.IS_PHONE_VERIFY_SETUP_FINISHED,
                out bool isPhoneVerifySetupFinished);
            // Only a SQLiteException makes this read fail; in that case nothing is shown this
            // round.
            if (!getIsPhoneVerifySetupFinished)
            {
                return false;
            }

            // Phone Verified
            if (isPhoneVerifySetupFinished)
            {
                return false;
            }

            var getLastPopupPhoneNumberVerifyNotification = TryGetValue(
                Keys.LAST_POPUP_WECHAT_NOTIFICATION,
                out DateTime lastPopupPhoneNumberVerifyNotificationTime);

            // Can't get last popup time, its first time bubble
            if (!getLastPopupPhoneNumberVerifyNotification)
            {
                // First time prompt phone number verify
                // 3 days after register, and not validate phone number
                if (DateTime.Now.Subtract(lastValidRegistrationTime).Days >=
                    NotificationLastingDays[0])
                {
                    // If popups, next popup intervals are 5 days, 7 days, 30 days.
                    TrySave(Keys.LAST_POPUP_PHONE_NUMBER_VERIFY_NOTIFICATION, 1);
                    // Example: a first check 3 days after registration gives Days = 3 >= 3, so the
                    // counter becomes 1 and the next interval is NotificationLastingDays[1] = 5.
                    return true;
                }

                return false;
            }

            var getPopupCount = TryGetValue(
                Keys.LAST_POPUP_PHONE_NUMBER_VERIFY_NOTIFICATION,
                out int day);
            // If the counter can't be read, it is reset to 1 and this round is skipped.
            if (!getPopupCount)
            {
                // This should ONLY not popup once
                TrySave(Keys.LAST_POPUP_PHONE_NUMBER_VERIFY_NOTIFICATION, (int)1);
                return false;
            }

            int @lasting;
            // Counter values 1 to 3 index the array directly (1→5, 2→7, 3→30 days). Values of 4 or
            // more keep the 30-day interval, and 0 or negative values reset the counter.
            var isRegularLasting = day >= 1 && day <= 3;
            if (isRegularLasting)
            {
                lasting = NotificationLastingDays[day];
            }
            else
            {
                // 4th popup and later, 30-day interval
                if (day >= 4)
                {
                    lasting = NotificationLastingDays[3];
                }
                else
                {
                    // Ignored invalid element in property dao
                    var trySave = TrySave(Keys.LAST_POPUP_PHONE_NUMBER_VERIFY_NOTIFICATION,
                        (int)1);
                    return false;
                }
            }

            // TimeSpan.Days truncates, so 4 days 23 hours counts as 4 and is not yet due for a
            // 5-day interval.
            if (DateTime.Now.Subtract(lastPopupPhoneNumberVerifyNotificationTime).Days >= lasting)
            {
                if (isRegularLasting)
                {
                    // The counter stops at 4: a count of 3 becomes 4, and the day >= 4 branch
                    // never increments it again.
                    var trySave = TrySave(Keys.LAST_POPUP_PHONE_NUMBER_VERIFY_NOTIFICATION,
                        (int)day + 1);
                }

                return true;
            }

            return false;
        }

        #endregion

        #region 2. Create Notification

        private NotificationTypes ProduceNotificationType()
        {
            try
            {
                // If this fails, the method returns None, so nothing is shown and no popup time is
                // saved.
                cachedUserInfo = ApiEndpoints.GetUserInfo();
            }
            catch (Exception e)
            {
                Log.Warn("Let user KEEP notified, if getting user info has encountered an error.", e);
                return NotificationTypes.None;
            }

            // Two-factor auth enabled, don't prompt.
            if (cachedUserInfo.tfAuthEnabled)
            {
                return NotificationTypes.None;
            }

            if (!cachedUserInfo.phoneVerified)
            {
                // Random.Next excludes its upper bound, so with three enum names it returns 1 or
                // 2. That picks BindWeChat or PhoneNumberVerify with equal odds and never None,
                // but it relies on the enum's member order.
                var length = Enum.GetNames(typeof(NotificationTypes)).Length;
                return (NotificationTypes)(new Random().Next(1, length));
            }

            // Reached when the phone is verified and two-factor auth is off.
            return NotificationTypes.BindWeChat;
        }

        #endregion

        #region 3. Execute Notification

        public void PopupNotification()
        {
            var validNotification = CheckNotificationStatus();
            if (!validNotification)
            {
                return;
            }

            var notificationType = ProduceNotificationType();
            switch (notificationType)
            {
                case NotificationTypes.BindWeChat:
                    RenleniaInteractor.Ui.AsyncShowNotifyMsg(
                        new TaskbarNotifierMgr.NotifyMsg(
                            TaskbarNotifierMgr.NotifyMsg.MsgKind.PROMPT_BIND_WECHAT));
                    break;

                case NotificationTypes.PhoneNumberVerify:
                    // Clicking this notification opens the phone-verify dialog through the WPF
                    // controller.
                    RenleniaInteractor.Ui.AsyncShowNotification(
                        ToolTipIcon.None,
                        StringResources.NEED_PHONE_AUTH,
                        StringResources.NEED_PHONE_AUTH_MSG,
                        () => RenleniaInteractor.Ui.WpfController.AsyncShowPhoneVerifyDialog(),
                        false);
                    break;

                // Returning here skips the popup-time save, so the next check still sees the old
                // time.
                case NotificationTypes.None:
                    return;

                default:
                    throw new ArgumentOutOfRangeException(
                        $"No such type of notification. type={notificationType}");
            }

            // Resolves to the key-checked DateTime overload; this is the time the next
            // CheckNotificationStatus reads as the last popup.
            TrySave(Keys.LAST_POPUP_WECHAT_NOTIFICATION, DateTime.Now);
        }

        #endregion

        #region 3.1 Save params

        /// <summary>
        /// Catches every exception type, whereas the bool and int readers catch only
        /// SQLiteException and let other exceptions propagate.
        /// </summary>
        private static bool TrySave<T>(string key, T value)
        {
            try
            {
                PropertyDAO.Save(RenleniaDb.Instance, DB_CONFIG_PROPERTY, key, value);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Exception encountered while saving {key}={value}",
                    e);
                return false;
            }
        }

        /// <summary>
        /// On failure, value is false and the caller must rely on the return value.
        /// </summary>
        private static bool TryGetValue(string key, out bool value)
        {
            value = false;
            try
            {
                value = PropertyDAO.GetBool(RenleniaDb.Instance, DB_CONFIG_PROPERTY, key, false);
                return true;
            }
            catch (SQLiteException e)
            {
                Log.Warn("Failed to get value from properties, it is first time to access?", e);
                return false;
            }
        }

        private static bool TryGetValue(string key, out int value)
        {
            value = 0;
            try
            {
                value = PropertyDAO.GetInt(RenleniaDb.Instance, DB_CONFIG_PROPERTY, key, 0);
                return true;
            }
            catch (SQLiteException e)
            {
                Log.Warn("Failed to get value from properties, it is first time to access?", e);
                return false;
            }
        }

        /// <summary>
        /// Null or empty names are rejected before the list lookup.
        /// </summary>
        private bool IsValidKeyName(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                return _userNotificationKeys.Contains(propertyName);
            }

            return false;
        }

        /// <summary>
        /// Stores the time as a NextShowTimeFormat string so the reader can parse it with
        /// ParseExact; only SQLiteException is caught.
        /// </summary>
        private bool TrySave(string propertyName, DateTime saveValue)
        {
            if (!IsValidKeyName(propertyName))
            {
                return false;
            }

            try
            {
                PropertyDAO.Save(
                    RenleniaDb.Instance,
                    DB_CONFIG_PROPERTY,
                    propertyName, saveValue
                        .ToString(NextShowTimeFormat));
                return true;
            }
            catch (SQLiteException e)
            {
                Log.Warn("[Notification] Exception encountered while saving " +
                         propertyName,
                    e);
                return false;
            }
        }

        /// <summary>
        /// Every failure path sets value to DateTime.Now, so callers must check the boolean and not
        /// the value.
        /// </summary>
        private bool TryGetValue(string propertyName, out DateTime value)
        {
            if (!IsValidKeyName(propertyName))
            {
                value = DateTime.Now;
                return false;
            }

            try
            {
                var stringValue = PropertyDAO.Get(RenleniaDb.Instance, DB_CONFIG_PROPERTY,
                    propertyName);
                // A null row or an empty stored string is treated as absent rather than as an
                // error.
                if (!string.IsNullOrEmpty(stringValue?.Value))
                {
                    // ParseExact uses the current culture for a purely numeric format with fixed
                    // separators; a stored string in another format throws FormatException, which
                    // is handled below.
                    value = DateTime.ParseExact(stringValue.Value, NextShowTimeFormat,
                        CultureInfo.CurrentCulture,
                        DateTimeStyles.None);
                    return true;
                }

                value = DateTime.Now;
                return false;
            }
            catch (SQLiteException e)
            {
                value = DateTime.Now;
                Log.Warn("[Notification] Exception encountered while reading " +
                         propertyName, e);
                return false;
            }
            catch (FormatException e)
            {
                value = DateTime.Now;
                Log.Warn("[Notification] Exception encountered while reading " +
                         propertyName, e);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The member order matters because ProduceNotificationType casts random numbers 1 and 2 to
        /// these values.
        /// </summary>
        private enum NotificationTypes
        {
            None,
            BindWeChat,
            PhoneNumberVerify
        }
    }
}
