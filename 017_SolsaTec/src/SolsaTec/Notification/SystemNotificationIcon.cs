/*
 * Lists the icons a system notification can show.
 */
namespace SolsaTec.Notification
{
    public enum SystemNotificationIcon
    {
        Logo,
        Info,
        Warning,
        Error
    }
}
