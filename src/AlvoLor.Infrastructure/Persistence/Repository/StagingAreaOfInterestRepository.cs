/*
 * Reads, stages and removes StagingAreaOfInterest rows on the scoped LemmyDbContext. Every read
 * also loads the row's linked AreaOfInterest, so callers can reach it without a second query.
 */
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Domain.Entities;
using AlvoLor.Infrastructure.Persistence.Data;
using Microsoft.EntityFrameworkCore;

namespace AlvoLor.Infrastructure.Persistence.Repository;

public class StagingAreaOfInterestRepository : IStagingAreaOfInterestRepository
{
    private readonly LemmyDbContext _dbContext;

    public StagingAreaOfInterestRepository(LemmyDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<StagingAreaOfInterest?> GetAreaByIdAsync(int id, CancellationToken cancellationToken)
    {
        return await _dbContext.StagingAreaOfInterests
            .Include(aoi => aoi.AreaOfInterest)
            .FirstOrDefaultAsync(aoi => aoi.Id == id, cancellationToken);
    }

    public async Task<StagingAreaOfInterest?> GetAreaByNameAsync(string areaName, CancellationToken cancellationToken)
    {
        return await _dbContext.StagingAreaOfInterests
            .Include(aoi => aoi.AreaOfInterest)
            .FirstOrDefaultAsync(aoi => aoi.Name.Equals(areaName), cancellationToken);
    }

    public async Task AddAsync(StagingAreaOfInterest stageArea, CancellationToken cancellationToken)
    {
        // Stages the insert only and returns nothing, so the row and its key exist in the database
        // only after the context is saved.
        await _dbContext.StagingAreaOfInterests.AddAsync(stageArea, cancellationToken);
    }

    public void Delete(StagingAreaOfInterest stageArea)
    {
        // Marks the entity for deletion only, and the delete takes effect on save.
        _dbContext.StagingAreaOfInterests.Remove(stageArea);
    }
    
    public Task<List<StagingAreaOfInterest>> GetAllAsync(CancellationToken cancellationToken)
    {
        // No ordering is applied, so the list comes back in whatever order the database returns.
        return _dbContext.StagingAreaOfInterests
            .Include(aoi => aoi.AreaOfInterest)
            .ToListAsync(cancellationToken);
    }
}
