/*
 * Scheduled job that syncs areas of interest under the shared SyncGate, then logs the duration and
 * the handler's count. It waits for the gate instead of skipping, and it makes no health check of
 * its own before calling the handler.
 */
using AlvoLor.Domain.Models;
using System.Diagnostics;
using AlvoLor.Application.Interfaces.Handlers;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Enums;

namespace AlvoLor.Lam.Scheduler.Jobs;

public class AreaSyncJob
{
    private readonly ILogger<AreaSyncJob> _logger;
    private readonly SyncGate _syncGate;
    private readonly ISyncAreaOfInterestHandler _syncAreaOfInterestHandler;

    public AreaSyncJob(
        ILogger<AreaSyncJob> logger,
        SyncGate syncGate,
        ISyncAreaOfInterestHandler aoiHandler)
    {
        _logger = logger;
        _syncGate = syncGate;
        _syncAreaOfInterestHandler = aoiHandler;
    }

    [TickerFunction(functionName: "AreaSyncJob", cronExpression: "%Jobs:updateAreasOfInterestCron%", TickerTaskPriority.Normal)]
    public async Task AreaSync(TickerFunctionContext context, CancellationToken cancellationToken)
    {
        _logger.LogInformation("{Job} started", nameof(AreaSync));
        
        // Acquire the database lock so no other job can interact with the DB
        // This will wait until the lock is released.
        await using var lease = await _syncGate.WaitAsync(cancellationToken);
        
        _logger.LogInformation("{Job} locked acquired. Starting for reals", nameof(AreaSync));
        // The stopwatch starts after the gate is held, so the logged milliseconds cover only the
        // sync and not the time spent waiting for other jobs.
        var watch = Stopwatch.StartNew();
        
        _logger.LogInformation("Syncing areas");
        // If this throws, await using still releases the lease, but the end line is not logged.
        var totalAreas = await _syncAreaOfInterestHandler.Handle(cancellationToken);

        _logger.LogInformation("{Job} ended: {ElapsedTime}ms. There were {TotalAffected}",
            nameof(AreaSync),
            watch.ElapsedMilliseconds,
            totalAreas);
    }
}
