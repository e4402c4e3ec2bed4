using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Domain.Entities;
using AlvoLor.Infrastructure.Persistence.Data;
using Microsoft.EntityFrameworkCore;

namespace AlvoLor.Infrastructure.Persistence.Repository;

public class ProcessingCaseRepository : IProcessingCaseRepository
{
    private readonly LemmyDbContext _context;

    public ProcessingCaseRepository(LemmyDbContext context)
    {
        _context = context;
    }

    public async Task<List<ProcessingCase>> GetAllAsync(CancellationToken ct)
    {
        // Results are tracked, so changes to them are saved by the next SaveChanges on this
        // context.
        return await _context.ProcessingCases
            .Include(pc => pc.Recipients)
            .Include(pc => pc.Issues)
            .OrderBy(pc => pc.ImportedAt)
            .AsSplitQuery()
            .ToListAsync(ct); // No AsNoTracking here! EF Core will auto-track these mutable entities.
    }

    /// <summary>
    /// Loads both collections so callers can edit recipients and issues on the returned case; null
    /// when the number is unknown.
    /// </summary>
    public async Task<ProcessingCase?> GetByCaseNumberAsync(string caseNumber, CancellationToken ct)
    {
        return await _context.ProcessingCases
            .Include(pc => pc.Recipients)
            .Include(pc => pc.Issues)
            .AsSplitQuery()
            .FirstOrDefaultAsync(pc => pc.CaseNumber == caseNumber, ct);
    }

    public async Task<ProcessingCase> AddAsync(ProcessingCase processingCase, CancellationToken ct)
    {
        return (await _context.ProcessingCases.AddAsync(processingCase, ct)).Entity;
    }

    public void Update(ProcessingCase processingCase)
    {
        // Because the entity is managed/tracked by default, you can just mutate the object's 
        // properties in memory, and EF Core's ChangeTracker will pick it up natively.
        // Calling .Update() safely marks the root entity for modification tracking.
        _context.ProcessingCases.Update(processingCase);
    }

    public void RemoveProcessingCase(ProcessingCase processingCase)
    {
        // Whether recipients and issues are removed too depends on the cascade rules of the model.
        _context.ProcessingCases.Remove(processingCase);
    }
}
