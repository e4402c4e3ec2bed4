/*
 * Scheduled job that deletes files through the system-clean handler and logs the elapsed time and
 * the file count. It takes no SyncGate lease, so it can run at the same time as the gated jobs,
 * within the scheduler's concurrency limit.
 */
using System.Diagnostics;
using AlvoLor.Application.Interfaces.Handlers;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Enums;

namespace AlvoLor.Lam.Scheduler.Jobs;

public class SystemCleanJob
{
    private readonly ILogger<SystemCleanJob> _logger;
    private readonly ISystemCleanFilesHandler _systemCleanFilesHandler;

    public SystemCleanJob(
        ILogger<SystemCleanJob> logger,
        ISystemCleanFilesHandler systemCleanFilesHandler)
    {
        _logger = logger;
        _systemCleanFilesHandler = systemCleanFilesHandler;
    }

    [TickerFunction(
        functionName: "SystemCleanupJob",
        cronExpression: "%Jobs:SystemCleanupCron%",
        TickerTaskPriority.Normal)]
    public async Task RunSystemCleanupJob(TickerFunctionContext context, CancellationToken cancellationToken)
    {
        _logger.LogInformation("{Job} started", nameof(SystemCleanJob));

        // If the handler throws, no end line is logged; the exception goes to the configured
        // ScheduledJobExceptionHandler.
        var watch = Stopwatch.StartNew();
        // The handler returns the number of deleted files, which the end line logs together with
        // the elapsed milliseconds.
        var totalDeletedFiles = await _systemCleanFilesHandler.Handle(cancellationToken);
        
        _logger.LogInformation("{Job} ended: {ElapsedTime}ms. Deleted {DeletedCases} files",
            nameof(SystemCleanJob),
            watch.ElapsedMilliseconds,
            totalDeletedFiles);
        
    }
}
