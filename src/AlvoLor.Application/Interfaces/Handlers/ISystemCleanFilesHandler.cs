/*
 * Defines the file cleanup job, which returns an int.
 */
namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface ISystemCleanFilesHandler
    {
        Task<int> Handle(CancellationToken cancellationToken);
    }
}
