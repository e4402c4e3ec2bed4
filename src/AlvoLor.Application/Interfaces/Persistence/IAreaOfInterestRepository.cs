/*
 * Persists areas of interest. Lookup by name returns null when the area is absent, lookup by id is
 * declared non-nullable, and Delete is synchronous.
 */
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Interfaces.Persistence
{
    public interface IAreaOfInterestRepository
    {
        Task<AreaOfInterest> GetAreaByIdAsync(int id, CancellationToken cancellationToken);

        Task<AreaOfInterest?> GetAreaByNameAsync(string areaName, CancellationToken cancellationToken);

        Task<AreaOfInterest> AddAsync(AreaOfInterest area, CancellationToken cancellationToken);

        void Delete(AreaOfInterest area);
    }
}
