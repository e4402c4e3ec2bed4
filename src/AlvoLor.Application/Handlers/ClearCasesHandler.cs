using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Persistence;
using Microsoft.Extensions.Options;

namespace AlvoLor.Application.Handlers;

public class ClearCasesHandler(
    ICommandContext dbContext,
    ICaseRepository caseRepository,
    IOptions<DatabaseSettings> dbSettings) : IClearCasesHandler
{
    public async Task<int> Handle(CancellationToken ct)
    {
        var totalDeletedCount = 0;
        
        var transactionId = await dbContext.BeginLemmyTransaction(ct);
        
        // Delete all cases older than x days.
        var daysOld = dbSettings.Value.MaxCaseAgeInDays;
        // The cutoff is midnight UTC. For example, with 30 days, a run at any time on the 31st
        // removes cases older than the 1st at 00:00. The age and the count rules share one
        // transaction.
        var cutoffDate = DateTime.UtcNow.Date.AddDays(-daysOld);
        var totalDateDeletedCases = await caseRepository.DeleteCasesOlderThanAsync(cutoffDate, ct);
        totalDeletedCount += totalDateDeletedCases;
            
        // Delete the X most-oldest cases if the total number exceeds the limit.
        var limitCaseCount = dbSettings.Value.MaxNumberOfCases; // if the limit exceeds, delete the oldest cases.
        // The count is taken after the age-based delete. This works only if that delete is already
        // visible inside the open transaction; otherwise the excess is counted too high.
        var totalCaseCount = await caseRepository.GetLemmyCaseCountAsync(ct); // total case count.

        if (totalCaseCount > limitCaseCount)
        {
            // For example, 1200 cases with a limit of 1000 means the 200 oldest are deleted.
            var deleteCount = totalCaseCount - limitCaseCount;
            var totalExcessLimitDeletedCases = await caseRepository.DeleteOldestLemmyCasesAsync(deleteCount, ct);
            totalDeletedCount += totalExcessLimitDeletedCases;
        }

        await dbContext.SaveAndCommitTransaction(transactionId, ct);

        return totalDeletedCount;
    }
}
