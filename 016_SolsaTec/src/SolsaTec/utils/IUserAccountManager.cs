/*
 * Declares the asynchronous account operations. These cover sign-up and sign-in by password or
 * token, password reset, email verification and sending, email and password changes, and fetching
 * user info. It also lists, switches to and removes recently signed-in users stored as
 * UserDataPath entries.
 */
#region

using SolsaTec.Wpf.Constants;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaTec.Wpf.Models;
using CaptchaInfo = SolsaTec.Helpers.CaptchaInfo;
using UserInfoBean = SolsaTec.Helpers.UserInfoBean;
using static SolsaTec.Common.SignedInUsers;
using VerifyEmailResponse = SolsaTec.Helpers.VerifyEmailResponse;

#endregion

namespace SolsaTec.utils
{
    internal interface IUserAccountManager
    {
        Task SendSignUp(
            string email,
            string password,
            string username,
            CaptchaInfo captcha);

        Task ResetPassword(string username, string token);
        /// <summary>
        /// Returns the CaptchaInfo type that SendEmail, SendSignUp and the token-based sign-in and
        /// sign-up calls take as input.
        /// </summary>
        Task<CaptchaInfo> PrepareAction(string username, bool forceShow = false);
        Task<VerifyEmailResponse> SendEmail(string username, CaptchaInfo captchaInfo);
        Task SendMail(string encryptedUsername);

        Task UpdateEmail(
            string username,
            string password,
            string newEmail,
            string token = null,
            string captchaValue = null);

        Task UpdatePassword(
            string username,
            string newPassword,
            string token,
            string captchaValue);

        Task<UserInfoBean> GetUserInfo();
        /// <summary>
        /// The only synchronous member, returning the recent users that SwitchToAccount and
        /// RemoveRecentUser accept.
        /// </summary>
        IEnumerable<UserDataPath> TryGetRecentSignedInUsers();
        Task SwitchToAccount(UserDataPath user);
        Task RemoveRecentUser(UserDataPath user);
        Task SendSignIn(string username, string password);

        Task SendSignInWithToken(string token, CaptchaInfo captcha);

        Task SendSignUpWithToken(string token, CaptchaInfo captcha);
    }
}
