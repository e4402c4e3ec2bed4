/*
 * Queries and trims LemmyCase rows through the scoped LemmyDbContext. AddAsync stages new cases
 * for a later save, while both delete methods run set-based SQL deletes that first remove the
 * targeted cases' CaseIssues and then the cases themselves.
 */
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Domain.Entities;
using AlvoLor.Infrastructure.Persistence.Data;
using Microsoft.EntityFrameworkCore;

namespace AlvoLor.Infrastructure.Persistence.Repository;

public class CaseRepository : ICaseRepository
{
    private readonly LemmyDbContext _dbContext;

    public CaseRepository(LemmyDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Picks the newest case by CreatedAt, and returns null when the table is empty.
    /// </summary>
    public async Task<LemmyCase?> GetLatestCreatedLemmyCaseAsync(CancellationToken ct)
    {
        return await _dbContext.LemmyCases
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(ct);
    }

    public async Task<LemmyCase> SaveLemmyCaseAsync(LemmyCase lemmyCase, CancellationToken ct)
    {
        return (await _dbContext.LemmyCases.AddAsync(lemmyCase, ct)).Entity;
    }

    public async Task<int> GetLemmyCaseCountAsync(CancellationToken ct)
    {
        return await _dbContext.LemmyCases.CountAsync(ct);
    }

    /// <summary>
    /// Deletes straight in the database, bypassing the change tracker and without a save; zero or
    /// negative counts delete nothing, and ties on ImportedAt go by Id.
    /// </summary>
    public async Task<int> DeleteOldestLemmyCasesAsync(
        int numberOfCasesToDelete,
        CancellationToken ct)
    {

        var oldestCases = _dbContext
            .LemmyCases
            .OrderBy(c => c.ImportedAt)
            .ThenBy(c => c.Id)
            .Take(numberOfCasesToDelete);
        // The issues go first: their foreign key to Case is enforced.
        await oldestCases.SelectMany(c => c.CaseIssues).ExecuteDeleteAsync(ct);
        // Re-runs the same ordered Take query, this time as the case delete, and returns only the
        // number of case rows removed, not the issues.
        return await oldestCases.ExecuteDeleteAsync(ct);
    }

    public async Task<int> DeleteCasesOlderThanAsync(DateTime cutoffDate, CancellationToken ct)
    {
        // Matches cases imported strictly before cutoffDate, so a case imported exactly at the
        // cutoff is kept.
        var oldCases = _dbContext.LemmyCases.Where(c => c.ImportedAt < cutoffDate);
        await oldCases.SelectMany(c => c.CaseIssues).ExecuteDeleteAsync(ct);
        return await oldCases.ExecuteDeleteAsync(ct);
    }

    public async Task<List<LemmyCase>> GetLemmyCasesWithIssuesFromDateAsync(DateTime fromDate,
        CancellationToken ct)
    {
        // The filtered Include loads only issues with IncludeInEmail set, but the Count filter
        // sees all issues, so a case whose issues are all excluded comes back with an empty
        // CaseIssues collection.
        return await _dbContext.LemmyCases
            .Include(c => c.CaseIssues
                .Where(ci => ci.IncludeInEmail))
            .Where(c => c.ImportedAt >= fromDate && c.CaseIssues.Count > 0)
            .ToListAsync(ct);
    }
}
