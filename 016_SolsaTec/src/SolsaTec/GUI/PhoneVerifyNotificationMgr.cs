/*
 * Decides when to remind the user to bind WeChat or verify a phone number, and shows the reminder.
 * PopupNotification is the entry point. NeedPrompt gates on the shell's notification state and on
 * dates and a step counter kept in the notification property store. GetNotificationType asks the
 * web account service which reminder applies. After a reminder is shown, the current time is
 * written under the countdown key, and the next NeedPrompt call measures from it. Most failed
 * reads count as "do not prompt now".
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Windows.Forms;
using log4net;
using App.Resources;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using Renlenia.Properties;

namespace SolsaTec.GUI
{
    public class PhoneVerifyNotificationMgr
    {
        /// <summary>
        /// GetNotificationType picks values 1 and 2 at random, so the order of these members
        /// matters.
        /// </summary>
        private enum NotificationTypes
        {
            None,
            BindWeChat,
            PhoneNumberVerify
        }


        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm";
        /// <summary>
        /// SaveLastPopTime and GetLastPopupTime accept only these keys and refuse any other.
        /// </summary>
        private readonly List<string> KEYS;
        private UserInfoBean u_info_;

        public PhoneVerifyNotificationMgr()
        {
            var list = new List<string>();
            list.Add(NotificationKeys.PROMPT_POPUP_COUNTDOWN);
            list.Add(NotificationKeys.PROMPT_POPUP_DATE);
            KEYS = list;
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof (PhoneVerifyNotificationMgr));
        /// <summary>
        /// Day gaps between reminders. Index 0 is the wait after the first recorded date. Indexes 1
        /// to 3 are used by step values 1 to 3. Any step of 4 or more keeps the last gap of 30
        /// days.
        /// </summary>
        private static readonly int[] INTERVALS = {3, 5, 7, 30};

        /// <summary>
        /// Returns true when a reminder is due and may update the stored step on the way.
        /// </summary>
        private bool NeedPrompt()
        {
            ShellHelper.QueryUserNotificationState notificationState;
            bool success = ShellHelper.QueryUserNotification(out notificationState);
            // A failed query is treated the same as a state that refuses notifications.
            if (!success || notificationState != ShellHelper.QueryUserNotificationState.QUNS_ACCEPTS_NOTIFICATIONS)
            {
                logger.Info(string.Format(NotificationLogTexts.Skip_popup_for_qu_ns_notification_state, notificationState));
                return false;
            }

            DateTime lastPopupTime;
            var success_parse_last_popup_time = GetLastPopupTime(
                out lastPopupTime, NotificationKeys.PROMPT_POPUP_DATE);

            // On the first run no date exists yet. Now is stored as the start date, the
            // countdown-started flag is cleared and no prompt is shown, so the first reminder
            // comes at least INTERVALS[0] days later.
            if (!success_parse_last_popup_time)
            {
                SaveLastPopTime(NotificationKeys.PROMPT_POPUP_DATE, DateTime.Now);
                SaveState(NotificationKeys.PROMPT_POPUP_COUNTDOWN_STARTED, false);
                return false;
            }

            bool isCountdownStarted;

            var success_is_countdown_stared =
                GetCountdownState(NotificationKeys.PROMPT_POPUP_COUNTDOWN_STARTED, out isCountdownStarted);
            if (!success_is_countdown_stared)
            {
                return false;
            }

            if (isCountdownStarted)
            {
                return false;
            }

            DateTime lastCountdownStartTime;
            var success_parse_countdown_start_time =
                GetLastPopupTime(out lastCountdownStartTime, NotificationKeys.PROMPT_POPUP_COUNTDOWN);
            // No reminder has been shown yet. TimeSpan.Days counts whole days, so a start date 2
            // days 23 hours ago is not due. At 3 days the step is set to 1 and a reminder is due.
            if (!success_parse_countdown_start_time)
            {
                var days = DateTime.Now.Subtract(lastPopupTime).Days;
                if (days >= INTERVALS[0])
                {
                    SaveState(NotificationKeys.PROMPT_POPUP_STEP, 1);
                    return true;
                }
                return false;
            }

            int stepIndex;
            var success_step = GetStep(NotificationKeys.PROMPT_POPUP_STEP, out stepIndex);
            if (!success_step)
            {
                SaveState(NotificationKeys.PROMPT_POPUP_STEP, 1);
                return false;
            }



            int NEXT_POPUP_DIV;
            bool needSetNextStep;
            // Step 1 waits 5 days, step 2 waits 7 and step 3 waits 30, and each moves the step on
            // once its wait is over. Step 4 or more waits 30 days and stays. A step of 0 or less,
            // including the default when no step is stored, resets to 1 without prompting.
            if (stepIndex >= 1 && stepIndex <= INTERVALS.Length - 1)
            {
                needSetNextStep = true;
                NEXT_POPUP_DIV = INTERVALS[stepIndex];
            }
            else
            {
                needSetNextStep = false;
                if (stepIndex >= INTERVALS.Length)
                {
                    NEXT_POPUP_DIV = INTERVALS[INTERVALS.Length - 1];
                }
                else
                {
                    SaveState(NotificationKeys.PROMPT_POPUP_STEP, 1);
                    return false;
                }
            }

            var diff = DateTime.Now.Subtract(lastCountdownStartTime);
            var days_diff = diff.Days;

            // The step is advanced here, before the caller has chosen or shown any reminder.
            if (days_diff >= NEXT_POPUP_DIV)
            {
                if (needSetNextStep)
                {
                    SaveState(NotificationKeys.PROMPT_POPUP_STEP, stepIndex + 1);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches the account from the web and keeps it in u_info_; any exception from the fetch
        /// gives None. Accounts with tfAuthEnabled get nothing, verified phones get the WeChat
        /// reminder, and unverified ones get either reminder at random.
        /// </summary>
        private NotificationTypes GetNotificationType()
        {
            try
            {
                u_info_ = AccountApi.GetUInfoFromWeb();
            }
            catch (Exception e)
            {
                logger.Warn("Failed to load user info from web", e);
                return NotificationTypes.None;
            }

            if (u_info_.tfAuthEnabled)
            {
                return NotificationTypes.None;
            }

            if (!u_info_.phoneVerified)
            {
                // With three members, Next(1, 3) yields 1 or 2, so None is never picked.
                var count = Enum.GetNames(typeof (NotificationTypes)).Length;
                return (NotificationTypes) new Random().Next(1, count);
            }
            return NotificationTypes.BindWeChat;
        }

        /// <summary>
        /// The countdown time is written only when a reminder was shown. A None result leaves the
        /// next check measured from the same earlier time.
        /// </summary>
        public void PopupNotification()
        {
            if (!NeedPrompt())
            {
                return;
            }


            var notificationType = GetNotificationType();

            switch (notificationType)
            {
                case NotificationTypes.BindWeChat:
                    RenleniaGUI.Instance.AsyncShowNotifyMsg(
                        new TaskbarNotifierMgr.NotifyMsg(
                            TaskbarNotifierMgr.NotifyMsg.MsgKind.PROMPT_BIND_WECHAT));
                    break;
                case NotificationTypes.PhoneNumberVerify:
                    RenleniaGUI.Instance.AsyncShowBalloonMsg(
                        ToolTipIcon.None, LocalizedResources.NEED_PHONE_AUTH, LocalizedResources.NEED_PHONE_AUTH_MSG,
                        (sender, args) => new PhoneVerifyDialog().Show());
                    break;
                case NotificationTypes.None:
                    return;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown type {0}", notificationType));
            }

            SaveLastPopTime(NotificationKeys.PROMPT_POPUP_COUNTDOWN, DateTime.Now);
        }


        /// <summary>
        /// Writes any value into the notification group. Every exception is logged and reported as
        /// false, and the callers in this class ignore the result.
        /// </summary>
        private static bool SaveState<T>(string key, T value)
        {
            try
            {
                PropertyDAO.Save(RenleniaDb.Instance, Resources.Notification, key, value);
                return true;
            }
            catch (Exception e)
            {
                logger.Warn(string.Format("Failed to save last notification, key:{0}, value:{1}", key, value), e);
                return false;
            }
        }

        /// <summary>
        /// Catches only SQLite errors; a missing value reads as false.
        /// </summary>
        private static bool GetCountdownState(string key, out bool value)
        {
            value = false;
            try
            {
                value = PropertyDAO.GetBool(RenleniaDb.Instance, Resources.Notification, key, false);
                return true;
            }
            catch (SQLiteException e)
            {
                logger.Warn("Failed to load countdown state", e);
                return false;
            }
        }

        /// <summary>
        /// A missing value reads as 0, which NeedPrompt treats as a step to reset.
        /// </summary>
        private static bool GetStep(string key, out int value)
        {
            value = 0;
            try
            {
                value = PropertyDAO.GetInt(RenleniaDb.Instance, Resources.Notification, key, 0);
                return true;
            }
            catch (SQLiteException e)
            {
                logger.Warn("Failed to get notification step", e);
                return false;
            }
        }

        private bool IsValidKey(string key)
        {
            return !string.IsNullOrEmpty(key) && KEYS.Contains(key);
        }

        /// <summary>
        /// Stores the date as text in DATE_FORMAT, which drops the seconds. GetLastPopupTime parses
        /// the same format with the same culture.
        /// </summary>
        private bool SaveLastPopTime(string key, DateTime date)
        {
            if (!IsValidKey(key))
            {
                return false;
            }
            try
            {
                PropertyDAO.Save(RenleniaDb.Instance, Resources.Notification, key,
                    date.ToString(DATE_FORMAT));
                return true;
            }
            catch (SQLiteException e)
            {
                logger.Warn(NotificationLogTexts.Failed_to_save_popup_time_for + key, e);
                return false;
            }
        }

        /// <summary>
        /// Returns false, with date set to now, when the key is refused, the value is missing or
        /// empty, the store fails or the text does not parse. Callers must check the result before
        /// using date.
        /// </summary>
        private bool GetLastPopupTime(out DateTime date, string key)
        {
            if (!IsValidKey(key))
            {
                date = DateTime.Now;
                return false;
            }

            try
            {
                var timeStr = PropertyDAO.Get(RenleniaDb.Instance, Resources.Notification, key);
                // A missing or empty value counts as no date; a malformed one makes ParseExact
                // throw FormatException, handled below like a missing date.
                if (!string.IsNullOrEmpty(timeStr?.Value))
                {
                    date = DateTime.ParseExact(timeStr.Value, DATE_FORMAT,
                        CultureInfo.CurrentCulture,
                        DateTimeStyles.None);
                    return true;
                }
                date = DateTime.Now;
                return false;
            }
            catch (SQLiteException e)
            {
                date = DateTime.Now;
                logger.Warn("Failed to load last popup time for " + key, e);
                return false;
            }
            catch (FormatException e)
            {
                date = DateTime.Now;
                logger.Warn("Failed to load last popup time for " + key, e);
                return false;
            }
        }
    }
}
