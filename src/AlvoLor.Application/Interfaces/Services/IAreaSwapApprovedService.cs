/*
 * Declares two asynchronous, cancellable swap operations for a staging area of interest, one named
 * for automatic approval.
 */
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Interfaces.Services
{
    public interface IAreaSwapApprovedService
    {
        Task AutoApprovedSwap(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellationToken);
        Task Swap(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellationToken);
    }
}
