/*
 * A clock stopped at the given UTC time; Now and NowDateOnly are that time in the machine's local
 * zone.
 */
using AlvoLor.Application.Interfaces.Common;

namespace AlvoLor.Tests;

public sealed class FixedClock(DateTime utcNow) : IDateTimeProvider
{
    public DateTime Now => UtcNow.ToLocalTime();
    public DateTime UtcNow => utcNow;
    public DateOnly NowDateOnly => DateOnly.FromDateTime(Now);
}
