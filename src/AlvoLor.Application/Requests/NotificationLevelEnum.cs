/*
 * Notification levels, with underlying values from zero for Info up to three for Fatal.
 */
namespace AlvoLor.Application.Requests
{
    public enum NotificationLevelEnum
    {
        Info,
        Warning,
        Error,
        Fatal
    }
}
