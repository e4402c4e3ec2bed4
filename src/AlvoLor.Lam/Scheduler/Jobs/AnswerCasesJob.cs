/*
 * Scheduled job that answers cases on a cron expression read from configuration. It stops early in
 * three cases: when jobs are set to area sync only, when the shared SyncGate is already held, or
 * when the external health check fails. Unlike the other gated jobs, it does not wait for the
 * gate. It skips the run instead, so a busy gate means a missed run rather than a queued one.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Handlers;
using Microsoft.Extensions.Options;
using AlvoLor.Domain.Models;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Enums;

namespace AlvoLor.Lam.Scheduler.Jobs;

public class AnswerCasesJob
{
    private readonly ILogger<AnswerCasesJob> _logger;
    private readonly IAnswerCasesHandler _handler;
    private readonly IOptions<CronJobSettings> _jobSettings;
    private readonly SyncGate _syncGate;
    private readonly ISolveRexHealthClient _healthClient;

    public AnswerCasesJob(
        ILogger<AnswerCasesJob> logger,
        IAnswerCasesHandler handler,
        IOptions<CronJobSettings> jobSettings,
        SyncGate syncGate,
        ISolveRexHealthClient healthClient)
    {
        _logger = logger;
        _handler = handler;
        _jobSettings = jobSettings;
        _syncGate = syncGate;
        _healthClient = healthClient;
    }

    /// <summary>
    /// The %Jobs:fetchCasesCron% form makes TickerQ take the cron expression from that
    /// configuration key instead of a literal.
    /// </summary>
    [TickerFunction(functionName: "AnswerCasesJob", cronExpression: "%Jobs:fetchCasesCron%", TickerTaskPriority.Normal)]
    public async Task RunAnswerCasesJob(TickerFunctionContext context, CancellationToken cancellationToken)
    {
        _logger.LogDebug("{Job} started", nameof(AnswerCasesJob));
        
        // 'Fetch and answer cases' is a configurable in the case-handling settings to determent if
        // we should only run the area sync, which allows us to shut off case handling completely if we choose to.  
        if (_jobSettings.Value.RunOnlyAreaSync)
        {
            _logger.LogWarning("Case handling is disabled. Skipping this run.");
            _logger.LogWarning("To enable case-handling you need to update your jobs.json file and set the property 'RunOnlyAreaSync' to false.");
            return;
        }
        
        // Acquire lease and hold it for the duration of the work.
        await using var lease = await _syncGate.TryAcquireAsync(cancellationToken);
        // A null lease means the gate is held elsewhere, so this run is dropped and the next one
        // starts only at the next cron match. Once a lease is obtained, await using releases it on
        // every exit below, including the health-check return and exceptions.
        if (lease == null)
        {
            _logger.LogInformation("{Job}: Another job is running, skipping this run [Could not acquire lease].", nameof(AnswerCasesJob));
            return;
        }
        
        _logger.LogDebug("Start healthcheck");
        var upAndRunning = await _healthClient.CheckHealth(cancellationToken);
        if (!upAndRunning)
        {
            _logger.LogError("AnswerCasesJob: Healthcheck failed on external API, skipping this run.");
            return;
        }

        _logger.LogDebug("Start handle cases");
        await _handler.Handle(cancellationToken);
        
    }
}
