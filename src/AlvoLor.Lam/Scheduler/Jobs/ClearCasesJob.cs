/*
 * Scheduled job that deletes cases through the clear-cases handler while holding the shared
 * SyncGate. It then logs how long the deletion took and how many cases were removed. Because it
 * waits for the gate, it queues behind any job that holds it.
 */
using System.Diagnostics;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Domain.Models;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Enums;

namespace AlvoLor.Lam.Scheduler.Jobs;

public class ClearCasesJob
{
    private readonly ILogger<ClearCasesJob> _logger;
    private readonly SyncGate _syncGate;
    private readonly IClearCasesHandler _clearCasesHandler;

    public ClearCasesJob(
        ILogger<ClearCasesJob> logger,
        SyncGate syncGate,
        IClearCasesHandler clearCasesHandler)
    {
        _syncGate = syncGate;
        _logger = logger;
        _clearCasesHandler = clearCasesHandler;
        
    }

    [TickerFunction(functionName: "ClearCasesJob", cronExpression: "%Jobs:ClearCasesCron%", TickerTaskPriority.Normal)]
    public async Task ClearCasesSync(TickerFunctionContext context, CancellationToken cancellationToken)
    {
        _logger.LogInformation("{Job} started", nameof(ClearCasesSync));
        
        // Acquire the database lock so no other job can interact with the DB
        // This will wait until the lock is released.
        await using var lease = await _syncGate.WaitAsync(cancellationToken);
        
        _logger.LogInformation("{Job} lock acquired. Starting for reals", nameof(ClearCasesSync));
        // Timing starts only once the lock is held, so waiting time is left out of the logged
        // milliseconds.
        var watch = Stopwatch.StartNew();

        _logger.LogInformation("Clearing cases");
        // The handler returns the deleted count. The lease stays held until the end line is logged
        // and the method returns.
        var totalDeletedCases = await _clearCasesHandler.Handle(cancellationToken);
        
        _logger.LogInformation("{Job} ended: {ElapsedTime}ms. Deleted {DeletedCases} cases",
            nameof(ClearCasesSync),
            watch.ElapsedMilliseconds,
            totalDeletedCases);
    }
}
