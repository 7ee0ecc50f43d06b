/*
 * Parses the UserId and GiftServer command-line options into static properties that are read
 * later, such as the user id sent with the status query.
 */
using SyvoNor.Utils;

namespace SolsaTec.Wpf.BlinkingTrayIcon {
    public static class StartupArgs {
        public static string UserId { get; private set; }

        public static string GiftTaskServer { get; private set; }

        public static void Initialize(string[] args) {
            var options = new OptionSet()
                .Add("UserId", c => UserId = c)
                .Add("GiftServer", c => GiftTaskServer = c);
            options.Parse(args);
        }
    }
}
