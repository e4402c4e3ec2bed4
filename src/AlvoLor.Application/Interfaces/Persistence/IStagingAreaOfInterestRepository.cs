/*
 * Declares persistence operations for staging areas of interest: looking one up by integer id or
 * by name, listing all, adding one, and deleting an entity instance the caller already holds.
 */
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Interfaces.Persistence
{
    public interface IStagingAreaOfInterestRepository
    {
        Task<StagingAreaOfInterest> GetAreaByIdAsync(int id, CancellationToken cancellationToken);
        Task<StagingAreaOfInterest> GetAreaByNameAsync(string areaName, CancellationToken cancellationToken);
        Task AddAsync(StagingAreaOfInterest stageArea, CancellationToken cancellationToken);
        void Delete(StagingAreaOfInterest area);
        Task<List<StagingAreaOfInterest>> GetAllAsync(CancellationToken cancellationToken);
    }
}
