/*
 * Stores, checks and removes a BCrypt hash of the account password, kept as a named property in
 * the local database. Storing runs on the thread pool, so a check made right after a store may
 * still see the previous hash, or none.
 */
using App.Resources;
using log4net;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System.Text;
using System.Threading;

namespace SolsaTec.Helpers {
    public class PwdHashHelper {
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(PwdHashHelper));

        /// <summary>
        /// 异步存储密码的哈希
        /// 一个可能的攻击场景：攻击者降级版本，此时本地数据库中没有密码哈希信息，自启动客户端
        /// 后依然可以获取用户的网盘里文件的信息。有偷看到的风险，但是让用户知道自己帐号绑定
        /// 了多少终端总是好事。
        /// </summary>
        /// <param name="password">Password.</param>
        public static void StorePwdHashToLocalDbAsync(string password) {
            // A null or empty password stores nothing and leaves any existing hash in place.
            if (string.IsNullOrEmpty(password)) {
                return;
            }

            // Hashing runs off the caller's thread because BCrypt is slow by design; the caller
            // gets no result back.
            ThreadPool.QueueUserWorkItem((e) => {                
                // A fresh salt is made on each call, so storing the same password twice gives
                // different hashes; CheckPassword reads the salt back out of the stored hash.
                string salt = BCrypt.GenerateSalt();
                string hashed = BCrypt.HashPassword(password, salt);
                PropertyDAO.Save(RenleniaDb.Instance, PropertyDAO.RENLENIA, StringTable.DecodeString(75307), hashed);
            });
        }

        /// <summary>
        /// 检查密码是否匹配
        /// </summary>
        public static bool VerifyPasswordAgainstLocalDb(string password) {
            var hashed = PropertyDAO.GetString(
                RenleniaDb.Instance, PropertyDAO.RENLENIA,
                StringTable.DecodeString(75307), string.Empty);
            // With no stored hash, verification fails instead of accepting any password.
            if (string.IsNullOrEmpty(hashed)) {
                return false;
            }

            return BCrypt.CheckPassword(password, hashed);
        }

        public static void DeletePwdHashInLocalDb() {
            // After this, VerifyPasswordAgainstLocalDb returns false until a new hash is stored.
            PropertyDAO.Delete(RenleniaDb.Instance, PropertyDAO.RENLENIA, StringTable.DecodeString(75307));
        }

    }
}
