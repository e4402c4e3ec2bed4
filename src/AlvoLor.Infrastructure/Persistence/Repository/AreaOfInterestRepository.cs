/*
 * Reads, stages and removes AreaOfInterest rows through the scoped LemmyDbContext. Lookups query
 * the database directly, while AddAsync and Delete only change tracked state that a later save on
 * the same context commits.
 */
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Domain.Entities;
using AlvoLor.Infrastructure.Persistence.Data;
using Microsoft.EntityFrameworkCore;

namespace AlvoLor.Infrastructure.Persistence.Repository;

public class AreaOfInterestRepository : IAreaOfInterestRepository
{
    private readonly LemmyDbContext _dbContext;

    public AreaOfInterestRepository(LemmyDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<AreaOfInterest?> GetAreaByIdAsync(int id, CancellationToken cancellationToken)
    {
        // Returns null when no row has this Id, and the match always runs as a database query
        // rather than a search of tracked entities.
        return await _dbContext.AreaOfInterests
            .FirstOrDefaultAsync(aoi => aoi.Id == id, cancellationToken);
    }

    public async Task<AreaOfInterest?> GetAreaByNameAsync(string areaName, CancellationToken cancellationToken)
    {
        return await _dbContext.AreaOfInterests
            .FirstOrDefaultAsync(aoi => aoi.Name.Equals(areaName), cancellationToken);
    }

    public async Task<AreaOfInterest> AddAsync(AreaOfInterest area, CancellationToken cancellationToken)
    {
        return (await _dbContext.AreaOfInterests.AddAsync(area, cancellationToken)).Entity;
    }

    public void Delete(AreaOfInterest area)
    {
        // Only marks the entity as Deleted, and the row stays until the context is saved.
        _dbContext.AreaOfInterests.Remove(area);
    }
}
