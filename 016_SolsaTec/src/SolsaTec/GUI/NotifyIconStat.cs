/*
 * States the notify icon can show: syncing, online or offline, the two rate-exhausted states, auth
 * failure, pending upgrade, the start and end of a RenleniaDir migration, the restart limit being
 * exceeded, error, paused, and None.
 */
using log4net;
using Microsoft.Win32;
using SolsaTec;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Plugins;
using Pri.LongPath;
using System.Windows.Forms;

namespace SolsaTec.GUI {
    public enum NotifyIconStat {
        Syncing,
        Online,
        Offline,
        TrafficRateExhausted,
        ProAccountRateExhausted,
        AuthFailed,
        ToBeUpgraded,
        StartRenleniaDirMigration,
        CompleteRenleniaDirMigration,
        ExceedRestartLimit,
        Error,
        Paused,
        None
    }
}
