/*
 * Scheduled job that sends the email report while holding the shared SyncGate.
 */
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Domain.Models;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Enums;

namespace AlvoLor.Lam.Scheduler.Jobs;

public class SendEmailReportJob
{
    private readonly ILogger<SendEmailReportJob> _logger;
    private readonly SyncGate _syncGate;
    private readonly ISendEmailReportHandler _sendEmailReportHandler;

    public SendEmailReportJob(
        ILogger<SendEmailReportJob> logger,
        SyncGate syncGate,
        ISendEmailReportHandler sendEmailReportHandler)
    {
        _logger = logger;
        _syncGate = syncGate;
        _sendEmailReportHandler = sendEmailReportHandler;
    }

    [TickerFunction(functionName: "SendEmailReportJob", cronExpression: "%Jobs:sendEmailReportCron%", TickerTaskPriority.Normal)]
    public async Task RunSendEmailOnIssuesJob(TickerFunctionContext context, CancellationToken cancellationToken)
    {
        // The job waits for the gate rather than skipping. Nothing is logged before the lock is
        // acquired, so a run blocked behind another job leaves no log line until the wait ends.
        await using var lease = await _syncGate.WaitAsync(cancellationToken);
        _logger.LogInformation("{Job} lock acquired.", nameof(SendEmailReportJob));
        
        // No health check runs here. The lease is released when the method returns or throws.
        await _sendEmailReportHandler.Handle(cancellationToken);
        
        _logger.LogDebug("SendEmailReportJob finished");
    }
}
