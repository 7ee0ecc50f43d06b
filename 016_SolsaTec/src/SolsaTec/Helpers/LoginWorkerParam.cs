/*
 * Read-only bundle of email, password and passcode, set once through a constructor and passed on
 * to a login step.
 */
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
        /// This two-argument form sets passcode to the empty string rather than null, so an
        /// instance built this way never has a null passcode.
        /// </summary>
        public LoginWorkerParam(string email, string password)
        {
            this.email = email;
            this.password = password;
            this.passcode = "";
        }
    }
}
