/*
 * Icon kinds a notification can show: logo, info, warning or error.
 */
namespace SolsaTec.Notification
{
    public enum NotificationIcon
    {
        Logo,
        Info,
        Warning,
        Error
    }
}
