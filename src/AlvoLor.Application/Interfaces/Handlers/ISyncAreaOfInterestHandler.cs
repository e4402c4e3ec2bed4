/*
 * Defines the area-of-interest sync job, which returns an int.
 */
namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface ISyncAreaOfInterestHandler
    {
        Task<int> Handle(CancellationToken cancellationToken);
    }
}
