/*
 * Two notification kinds, where ActionRequired is the default zero value.
 */
namespace AlvoLor.Application.Requests
{
    public enum NotificationTypeEnum
    {
        ActionRequired,
        Informational,
    }
}
