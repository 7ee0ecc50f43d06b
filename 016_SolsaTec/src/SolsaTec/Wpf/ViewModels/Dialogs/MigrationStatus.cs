/*
 * Marks whether a migration is still processing, succeeded or failed.
 */
using System.Data.SQLite;
using System.Windows;
using log4net;
using Newtonsoft.Json;
using Pri.LongPath;

namespace SolsaTec.Wpf.ViewModels.Dialogs
{
    internal enum MigrationStatus
    {
        Processing,
        Success,
        Failed
    }
}
