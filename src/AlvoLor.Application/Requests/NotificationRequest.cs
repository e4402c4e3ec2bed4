/*
 * Notification payload whose header and body may be null. The primary constructor sets all four
 * values, and the init setters allow overriding them only during object initialization.
 */
namespace AlvoLor.Application.Requests;

public class NotificationRequest(
    string? header,
    string? body,
    NotificationTypeEnum notificationType,
    NotificationLevelEnum notificationLevel)
{
    public string? Header { get; init; } = header;
    public string? Body { get; init; } = body;
    public NotificationTypeEnum NotificationType { get; init; } = notificationType;
    public NotificationLevelEnum NotificationLevel { get; init; } = notificationLevel;
}
