/*
 * Defines the area approval check job, which returns an int.
 */
namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface ICheckApprovalAreaOfInterestHandler
    {
        Task<int> Handle(CancellationToken cancellationToken);
    }
}
