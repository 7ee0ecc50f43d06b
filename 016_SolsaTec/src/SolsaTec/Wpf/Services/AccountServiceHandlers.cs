/*
 * Wraps account operations (sign-up, email verification, phone verification and starting a team
 * free trial) in one shared flow: validate the form group, show a loading indicator, wait a fixed
 * delay, then run the caller's action. Failures from validation or the action are caught and
 * turned into a dialog instead of propagating. A quota failure shows fixed resource text. Other
 * errors are logged and passed to EmailService.ParseError, which decides between an async dialog
 * showing the raw message and a blocking MessageBox showing the parsed description. Callers learn
 * the outcome only from the returned bool or ResultValue.
 */
using log4net;
using SolsaTec.Wpf.Controls;
using SolsaTec.Wpf.Services.Exceptions;
using SolsaTec.Helpers;
using SolsaTec.Service;
using System;
using System.Threading.Tasks;
using System.Windows;
using SolsaTec.Wpf.Properties;

namespace SolsaTec.Wpf.Services
{
    public class AccountServiceHandlers
    {
        /// <summary>
        /// One logger shared by every handler.
        /// </summary>
        static readonly ILog _log = LogManager.GetLogger(typeof(AccountServiceHandlers));

        public static async Task<bool> TrySignUpAsync(Func<Task> action, RequiredValidateGroup group)
        {
            try
            {
                // Validation runs before the loading indicator, so invalid input returns false
                // without showing it or invoking the action.
                if (!group.Validate()) return false;
                // The using block disposes the loading indicator before control reaches either
                // catch, so it is closed before any error dialog appears.
                using (DialogService.Loading())
                {
                    // The action starts only after this delay, so every call that passes
                    // validation takes at least this long.
                    await Task.Delay(Constants.LOADING_ANIMATION_DELAY);
                    await action();
                }
                // True only when the action finished without throwing.
                return true;
            }
            catch (OverQuotaException ex)
            {
                // This clause sits before the general catch, so quota failures get fixed text and
                // skip logging and error parsing.
                await DialogService.ShowMessageBoxAsync(
                    Resources.TrySignUpFailed,
                    Resources.OverQuotaDetailError);
            }
            catch (Exception ex)
            {
                _log.Error("TrySignUp Failed", ex);
                const string text = "无法完成操作";
                // An empty or null result means the error could not be described, and the raw
                // exception message is shown instead.
                string errorDescription = EmailService.ParseError(ex);
                if (string.IsNullOrEmpty(errorDescription))
                {
                    await DialogService.ShowMessageBoxAsync(text, ex.Message);
                }
                else
                {
                    // Unlike the awaited dialog, MessageBox.Show blocks until the user dismisses
                    // it, and passing null gives it no caption.
                    MessageBox.Show(
                        errorDescription,
                        null,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            // Reached only after one of the catch blocks has shown its message.
            return false;
        }

        public static async Task<ResultValue<VerifyEmailResponse>> TryVerifyEmailAsync(
            Func<Task<VerifyEmailResponse>> action, RequiredValidateGroup group)
        {
            try
            {
                // Validation failure returns the same failure value as an exception, so callers
                // cannot tell the two apart.
                if (!group.Validate()) return ResultValue<VerifyEmailResponse>.FromFailure();
                using (DialogService.Loading())
                {
                    await Task.Delay(Constants.LOADING_ANIMATION_DELAY);
                    // The response is wrapped only after the action completes, and returning here
                    // still disposes the loading indicator.
                    return ResultValue<VerifyEmailResponse>.FromSuccess(await action());
                }
            }
            catch (OverQuotaException ex)
            {
                await DialogService.ShowMessageBoxAsync(
                    Resources.TrySignUpFailed,
                    Resources.OverQuotaDetailError);
            }
            catch (Exception ex)
            {
                _log.Error("TryApplyInvitationCode Failed", ex);
                string errorDescription = EmailService.ParseError(ex);
                if (string.IsNullOrEmpty(errorDescription))
                {
                    // Uses the resource title, whereas the other handlers use a fixed literal.
                    await DialogService.ShowMessageBoxAsync(Resources.OperationFailed, ex.Message);
                }
                else
                {
                    MessageBox.Show(
                        errorDescription,
                        null,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            return ResultValue<VerifyEmailResponse>.FromFailure();
        }

        /// <summary>
        /// Follows the same flow as the sign-up handler, including its log text and title.
        /// </summary>
        public static async Task<bool> TryVerifyPhoneAsync(Func<Task> action,
            RequiredValidateGroup group)
        {
            try
            {
                if (!group.Validate()) return false;
                using (DialogService.Loading())
                {
                    await Task.Delay(Constants.LOADING_ANIMATION_DELAY);
                    await action();
                }
                return true;
            }
            catch (OverQuotaException ex)
            {
                await DialogService.ShowMessageBoxAsync(
                    Resources.TrySignUpFailed,
                    Resources.OverQuotaDetailError);
            }
            catch (Exception ex)
            {
                _log.Error("TrySignUp Failed", ex);
                const string text = "无法完成操作";
                string errorDescription = EmailService.ParseError(ex);
                if (string.IsNullOrEmpty(errorDescription))
                {
                    await DialogService.ShowMessageBoxAsync(text, ex.Message);
                }
                else
                {
                    MessageBox.Show(
                        errorDescription,
                        null,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow again: true only when validation passes and the action completes.
        /// </summary>
        public static async Task<bool> TryStartTeamFreeTrialAsync(Func<Task> action,
            RequiredValidateGroup group)
        {
            try
            {
                if (!group.Validate()) return false;
                using (DialogService.Loading())
                {
                    await Task.Delay(Constants.LOADING_ANIMATION_DELAY);
                    await action();
                }
                return true;
            }
            catch (OverQuotaException ex)
            {
                await DialogService.ShowMessageBoxAsync(
                    Resources.TrySignUpFailed,
                    Resources.OverQuotaDetailError);
            }
            catch (Exception ex)
            {
                _log.Error("TrySignUp Failed", ex);
                const string text = "无法完成操作";
                string errorDescription = EmailService.ParseError(ex);
                if (string.IsNullOrEmpty(errorDescription))
                {
                    await DialogService.ShowMessageBoxAsync(text, ex.Message);
                }
                else
                {
                    MessageBox.Show(
                        errorDescription,
                        null,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            return false;
        }
    }
}
