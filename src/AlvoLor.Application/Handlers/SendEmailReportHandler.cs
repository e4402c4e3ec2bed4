/*
 * Builds and sends a report of cases that recorded issues since the previous scheduled run. Handle
 * takes the cron schedule's previous occurrence as the start date, loads the matching cases, and
 * stops without sending when there are none. Otherwise GetCaseIssuesMessage formats each case
 * number in bold with its error messages in italics beneath, using HTML tags. The text then goes
 * out through the case client as an action-required notification.
 */
using System.Text;
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Application.Requests;
using AlvoLor.Domain.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AlvoLor.Application.Handlers;

public class SendEmailReportHandler(
    ICaseRepository caseRepository, 
    ISolveRexCaseClient ellaCaseClient, 
    ILogger<SendEmailReportHandler> logger, 
    ICronValidator cronValidator,
    IOptions<CronJobSettings> cronJobSettings) : ISendEmailReportHandler
{
    public async Task Handle(CancellationToken ct)
    {
        // The window starts at the previous occurrence of the cron expression, so a report covers
        // what arrived since the last scheduled run.
        var fromDateTime = cronValidator.GetPreviousRun(cronJobSettings.Value.SendEmailReportCron);
        var cases = await caseRepository.GetLemmyCasesWithIssuesFromDateAsync(fromDateTime, ct);

        if (cases.Count == 0)
        {
            logger.LogInformation("No cases found with issues, will not send email report.");
            return;
        }
        
        logger.LogDebug($"Found {cases.Count} cases with issues. Will send email report.");

        var caseIssuesMessage = GetCaseIssuesMessage(cases);
        
        var request = new NotificationRequest("Rapport från Ledningsägarmodulen", caseIssuesMessage, 
            NotificationTypeEnum.ActionRequired, NotificationLevelEnum.Info);
        
        await ellaCaseClient.SendNotificationAsync(request, ct);
        
        logger.LogDebug("Email request sent successfully.");
    }

    public string GetCaseIssuesMessage(List<LemmyCase> cases)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Följande ärenden kunde inte besvaras av Ledningsägarmodulen och behöver hanteras manuellt:");
        sb.AppendLine();
        foreach (var c in cases)
        {
            sb.AppendLine($"<b>{c.CaseNumber}</b>:");
            // A case with no issues still gets its heading, just no error lines.
            foreach (var caseIssue in c.CaseIssues)
            {
                sb.AppendLine($"Felmeddelande: <i>{caseIssue.ErrorMessage}</i>");
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }
}
