/*
 * Checks CronValidator against a clock fixed half a second after 03:30:00 UTC, the moment a job
 * with a 03:30 cron would start.
 */
namespace AlvoLor.Tests;

public class CronValidatorTests
{
    private static readonly CronValidator.CronValidator Validator =
        new(new FixedClock(new DateTime(2026, 3, 10, 3, 30, 0, 500, DateTimeKind.Utc)));

    [Fact]
    public void ValidateCronExpression_TakesSixFieldsOrBlank()
    {
        Assert.True(Validator.ValidateCronExpression("0 0/10 * * * *"));
        Assert.True(Validator.ValidateCronExpression(""));
        Assert.False(Validator.ValidateCronExpression("0/10 * * * *"));
        Assert.False(Validator.ValidateCronExpression("every day"));
    }

    [Fact]
    public void GetPreviousRun_IsTheOccurrenceBeforeTheOneThatStartedThisRun()
    {
        // At 03:30:00.5 the daily 03:30 run has just begun, so the previous run is the one a day
        // earlier. For every ten minutes it is 03:20.
        Assert.Equal(new DateTime(2026, 3, 9, 3, 30, 0, DateTimeKind.Utc), Validator.GetPreviousRun("0 30 3 * * *"));
        Assert.Equal(new DateTime(2026, 3, 10, 3, 20, 0, DateTimeKind.Utc), Validator.GetPreviousRun("0 0/10 * * * *"));
        Assert.Equal(default, Validator.GetPreviousRun("0 0 0 1 1 *"));
    }
}
