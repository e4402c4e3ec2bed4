/*
 * Exposes the machine clock's local time, UTC time and local calendar date through an injectable
 * interface.
 */
using AlvoLor.Application.Interfaces.Common;

namespace AlvoLor.Infrastructure.Common;

public class DateTimeProvider : IDateTimeProvider
{
    public DateTime Now => DateTime.Now;
    public DateTime UtcNow => DateTime.UtcNow;
    public DateOnly NowDateOnly => DateOnly.FromDateTime(DateTime.Now);
}
