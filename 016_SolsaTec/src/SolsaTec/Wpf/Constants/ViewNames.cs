/*
 * Groups the application's view names as string constants, nested by area: authentication,
 * settings and wizards. Each value comes from nameof, so it always equals its own identifier, and
 * all sixteen values are distinct across the groups.
 */
namespace SolsaTec.Wpf.Constants {
    public static class ViewNames {
        public static class Authentication {
            /// <summary>
            /// Because nameof is evaluated at compile time, renaming a constant also changes its
            /// string, so text stored or compared elsewhere under the old name no longer matches.
            /// </summary>
            public const string SwitchAccount = nameof(SwitchAccount);
            public const string ConfirmVerificationCode = nameof(ConfirmVerificationCode);
            public const string PhoneNumberVerification = nameof(PhoneNumberVerification);

            public const string SignIn = nameof(SignIn);
            public const string SignInByWebAssistance = nameof(SignInByWebAssistance);
            public const string SignInForEnterprise = nameof(SignInForEnterprise);

            public const string ReSignIn = nameof(ReSignIn);
            public const string SignUp = nameof(SignUp);
            public const string SignUpLead = nameof(SignUpLead);
        }

        public static class Settings {
            public const string General = nameof(General);
            public const string Storage = nameof(Storage);
            public const string Network = nameof(Network);
            public const string About = nameof(About);
        }

        public static class Wizards {
            public const string WelcomeWizard = nameof(WelcomeWizard);
            public const string PathMappingSettingWizard = nameof(PathMappingSettingWizard);
            public const string PathMappingSettingDetail = nameof(PathMappingSettingDetail);
        }
    }
}
