using log4net;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System;
using System.Threading.Tasks;

namespace SolsaTec.Helpers
{
    public class LoginWorkerParam
    {
        public readonly string email;
        public readonly string password;
        public readonly string passcode;

        public LoginWorkerParam(string email, string password, string passcode)
        {
            this.email = email;
            this.password = password;
            this.passcode = passcode;
        }

        /// <summary>
        /// Passcode is empty, not null, when none is given.
        /// </summary>
        public LoginWorkerParam(string email, string password)
        {
            this.email = email;
            this.password = password;
            this.passcode = "";
        }
    }

    public class PwdHashHelper
    {
        private static readonly ILog log = LogManager.GetLogger(
            typeof(PwdHashHelper));

        /// <summary>
        /// Runs on the thread pool; an empty password leaves any stored hash untouched.
        /// </summary>
        public static Task StorePwdHashToLocalDbAsync(string password)
        {
            Task task = Task.Run(() =>
            {
                if (String.IsNullOrEmpty(password))
                {
                    return;
                }

                // A fresh salt each time, so storing the same password twice gives different
                // hashes.
                string salt = BCrypt.GenerateSalt();
                string hpassword = BCrypt.HashPassword(password, salt);
                // Only the bcrypt hash is written, never the plain password.
                PropertyDAO.Save(RenleniaDb.Instance, DbProperty.Type.META,
                    DbProperty.Name.PASSWORD_HASH, hpassword);
            });
            return task;
        }

        public static bool VerifyPasswordAgainstLocalDb(string password)
        {
            string basePassword = PropertyDAO.GetString(RenleniaDb.Instance,
                DbProperty.Type.META, DbProperty.Name.PASSWORD_HASH, "");

            // With no stored hash the check always fails instead of comparing against an empty
            // value.
            if (String.IsNullOrEmpty(basePassword))
            {
                return false;
            }

            return BCrypt.CheckPassword(password, basePassword);
        }

        public static void DeletePwdHashInLocalDb()
        {
            PropertyDAO.Delete(RenleniaDb.Instance,
                DbProperty.Type.META, DbProperty.Name.PASSWORD_HASH);
        }
    }
}
