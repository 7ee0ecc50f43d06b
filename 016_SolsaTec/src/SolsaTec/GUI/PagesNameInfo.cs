/*
 * Names the welcome, login, register, completion and five help pages as string constants, so code
 * refers to each page through one shared value.
 */
namespace SolsaTec.GUI
{
    class PagesNameInfo
    {
        public const string WELCOME = "Welcome";
        public const string LOGIN = "Login";
        public const string REGISTER = "Register";
        public const string COMPLETE = "Complete";

        public const string HELP1 = "Help1";
        public const string HELP2 = "Help2";
        public const string HELP3 = "Help3";
        public const string HELP4 = "Help4";
        public const string HELP5 = "Help5";
    }
}
