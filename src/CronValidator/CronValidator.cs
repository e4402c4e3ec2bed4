using Cronos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using AlvoLor.Application.Interfaces.Common;
using AlvoLor.Application.Interfaces;
using System.Linq;
namespace CronValidator;

public class CronValidator(IDateTimeProvider dateTimeProvider) : ICronValidator
{
    private readonly IDateTimeProvider _dateTimeProvider = dateTimeProvider;
    public bool ValidateCronExpression(string cron)
    {
        // Blank counts as valid, and anything else must include a seconds field.
        return string.IsNullOrWhiteSpace(cron) || CronExpression.TryParse(cron, CronFormat.IncludeSeconds, out _);
    }

    public DateTime GetPreviousRun(string cron)
    {
        var now = _dateTimeProvider.UtcNow;
        // The latest occurrence before now is the run that is going on, so the one before it is
        // returned, or default(DateTime) when the last ten days hold fewer than two. Blank or
        // invalid input throws here even though validation accepts blank.
        return CronExpression.Parse(cron, CronFormat.IncludeSeconds).GetOccurrences(now.AddDays(-10), now, fromInclusive: true, toInclusive: false).SkipLast(1).LastOrDefault();
    }
}
