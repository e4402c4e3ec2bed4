using AlvoLor.Application.Requests;
using AlvoLor.Application.Responses;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Enums;

namespace AlvoLor.Application.Interfaces.EllaClients
{
    public interface ISolveRexAreaClient
    {
        /// <summary>
        /// Request a new area to be made
        /// </summary>
        /// <param name="areaRequest"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task<CreateAreaResponse> NewAreaRequest(CreateAreaRequest areaRequest, CancellationToken cancellation);

        /// <summary>
        /// Request a new area request, updating the previous version
        /// </summary>
        /// <param name="areaRequest"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task<UpdateAreaResponse> UpdateAreaRequest(UpdateAreaRequest areaRequest, CancellationToken cancellation);

        /// <summary>
        /// Request to delete a previous area. Will fail if the area does not exist
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task<bool> DeleteAreaRequest(Guid areaId, CancellationToken cancellation);

        /// <summary>
        /// Deletes an area from Lk. No approval is required, but an email will be sent out to, admins
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task DeleteAreaFromLk(Guid areaId, CancellationToken cancellation);

        /// <summary>
        /// After creating a new area, an "update" request is sent out. In order to make this new area public (so the cable owners can find it), we need to tell Lk to replace the old areas with the new ones
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task SwapAreaRequest(Guid areaId, CancellationToken cancellation);

        /// <summary>
        /// Check if "swap" has been approved. Also handles the swapping
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="cancellation"></param>
        /// <returns>True if the area is validated AND the approval to swap has been APPROVED</returns>
        Task<AreaApprovalStatus> IsSwapApprovedRequest(Guid areaId, CancellationToken cancellation);

        /// <summary>
        /// Check if "delete" has been approved. Also handles the deletion
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="cancellation"></param>
        /// <returns>True if the area is deleted. False otherwise.</returns>
        Task<AreaApprovalStatus> IsDeleteApprovedRequest(Guid areaId, CancellationToken cancellation);

        /// <summary>
        /// Check if the area is approved for to be swapped/deleted on Lk side
        /// </summary>
        /// <param name="stagingAreaOfInterest"></param>
        /// <param name="cancellation"></param>
        /// <returns>True if it is OK to swap/delete the area</returns>
        Task<AreaApprovalStatus> CheckForApproval(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellation);

        /// <summary>
        /// Checks if we already have created the area on Lk side. Never create multiple areas with the same name
        /// </summary>
        /// <param name="getAreaRequest"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task<Guid?> GetAreaIdIfExists(GetAreaRequest getAreaRequest, CancellationToken cancellation);

        /// <summary>
        /// Sends a notification through the area client.
        /// </summary>
        Task SendNotificationAsync(NotificationRequest notificationRequest, CancellationToken cancellation);
    }
}
