/*
 * Persists LemmyCase records. It reads the latest case and the cases with issues from a date,
 * saves and counts cases, and deletes either the oldest N cases or those older than a cutoff, with
 * each delete returning an int.
 */
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Interfaces.Persistence
{
    public interface ICaseRepository
    {
        Task<LemmyCase> GetLatestCreatedLemmyCaseAsync(CancellationToken ct);

        Task<LemmyCase> SaveLemmyCaseAsync(LemmyCase lemmyCase, CancellationToken ct);

        Task<int> GetLemmyCaseCountAsync(CancellationToken ct);

        Task<int> DeleteOldestLemmyCasesAsync(int numberOfCasesToDelete, CancellationToken ct);

        Task<int> DeleteCasesOlderThanAsync(DateTime cutoffDate, CancellationToken ct);

        Task<List<LemmyCase>> GetLemmyCasesWithIssuesFromDateAsync(DateTime fromDate, CancellationToken ct);
    }
}
