/*
 * Scheduled job that checks approvals of areas of interest and logs how many areas were affected.
 * It waits for the shared SyncGate rather than skipping, then calls the external health check
 * before doing any work.
 */
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Domain.Models;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Enums;

namespace AlvoLor.Lam.Scheduler.Jobs;

public class AreaApprovalJob
{

    private readonly ILogger<AreaApprovalJob> _logger;
    private readonly SyncGate _syncGate;
    private readonly ICheckApprovalAreaOfInterestHandler _checkApprovalAreaOfInterestHandler;
    private readonly ISolveRexHealthClient _healthClient;

    public AreaApprovalJob(
        ILogger<AreaApprovalJob> logger,
        SyncGate syncGate,
        ICheckApprovalAreaOfInterestHandler checkAoiHandler,
        ISolveRexHealthClient healthClient)
    {
        _logger = logger;
        _syncGate = syncGate;
        _checkApprovalAreaOfInterestHandler = checkAoiHandler;
        _healthClient = healthClient;
    }
    
    [TickerFunction(functionName: "AreaApprovalJob", cronExpression: "%Jobs:checkAreaChangeApprovalCron%", TickerTaskPriority.Normal)]
    public async Task AreaApproval(TickerFunctionContext context, CancellationToken cancellationToken)
    {
        _logger.LogDebug("{Job} started", nameof(AreaApproval));

        // WaitAsync blocks until the gate is free or the token is cancelled. The lease is released
        // when the method exits, including the early return after a failed health check.
        await using var lease = await _syncGate.WaitAsync(cancellationToken);
        _logger.LogDebug("{Job} locked acquired", nameof(AreaApproval));

        _logger.LogDebug("Start healthcheck");
        
        // A false result ends the run with nothing done, and the job runs again at the next cron
        // match.
        var upAndRunning = await _healthClient.CheckHealth(cancellationToken);
        if (!upAndRunning)
        {
            _logger.LogError("AreaSync: Healthcheck failed on external API, skipping this run.");
            return;
        }
        
        _logger.LogDebug("Start area approval");
        
        // The handler's count is only logged at debug level, so it does not appear unless debug
        // logging is enabled.
        var amountAffected = await _checkApprovalAreaOfInterestHandler.Handle(cancellationToken);
        _logger.LogDebug(
            "{Job} area approval completed. Total affected areas: {amountAffected}", 
            nameof(AreaApproval),
            amountAffected);
    }
}
