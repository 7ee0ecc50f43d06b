/*
 * Defines string constants used as page identifiers for the welcome, login, registration,
 * completion, five help pages and phone verification, so pages are referred to by one shared name.
 */
using System.Windows.Forms;
using SolsaTec.Helpers;


namespace App.Resources
{
  internal class PageNames
  {
    public const string WelcomePage = "Welcome";
    public const string LoginPage = "Login";
    public const string RegisterPage = "Register";
    public const string CompletePage = "Complete";

    public const string HelpPage1 = "Help1";
    public const string HelpPage2 = "Help2";
    public const string HelpPage3 = "Help3";
    public const string HelpPage4 = "Help4";
    public const string HelpPage5 = "Help5";

    public const string PhoneVerifyPage = "PhoneVerify";
  }
}
