/*
 * Both enums start at one, so default zero names no member.
 */
using System.Runtime.CompilerServices;

namespace SolsaTec.Wpf.Helpers {
    public enum Theme {
        LIGHT = 1,
        DARK = 2,
        FLLOW_SYSTEM = 3
    }

    public enum ColorMode {
        Light = 1,
        Dark = 2
    }
}
