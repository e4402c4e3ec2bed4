using TickerQ.Utilities.Interfaces;

namespace AlvoLor.Lam.Scheduler;

/// <summary>
/// Logs an exception that a scheduled job let through, with the job's name.
/// </summary>
public class ScheduledJobExceptionHandler(ILogger<ScheduledJobExceptionHandler> logger) : ITickerExceptionHandler
{
    public Task HandleExceptionAsync(Exception exception, string functionName)
    {
        logger.LogError(exception, "Job {Job} failed: {Message}", functionName, exception.Message);
        return Task.CompletedTask;
    }
}
