using AlvoLor.Application.Requests;
using AlvoLor.Domain.Models.Case;

namespace AlvoLor.Application.Interfaces.EllaClients
{
    public interface ISolveRexCaseClient
    {
        /// <summary>
        /// Get any new cases available from Lk since the specified upper case id
        /// </summary>
        /// <param name="previousCaseId"></param>
        /// <param name="limit">The maximum number of cases to fetch. Max is 100</param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task<List<CableOwnerCase>> GetCasesFromPreviousCaseId(string previousCaseId, int limit = 100, CancellationToken cancellation = default);

        /// <summary>
        /// Tell Lk that we want to take the responsibility of the specified case
        /// </summary>
        /// <param name="caseId"></param>
        /// <param name="recipientId"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task TakeCase(string caseId, string areaType, Guid recipientId, CancellationToken cancellation = default);

        /// <summary>
        /// Releases the responsibility of the specified case
        /// </summary>
        /// <param name="caseId"></param>
        /// <param name="recipientId"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task UntakeCase(string caseId, string areaType, Guid recipientId, CancellationToken cancellation = default);

        /// <summary>
        /// Replies to a case
        /// </summary>
        /// <param name="caseId"></param>
        /// <param name="recipientId"></param>
        /// <param name="caseReply"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        Task ReplyToCase(string caseId, string areaType, Guid recipientId, CaseReplyRequest caseReply, CancellationToken cancellation = default);

        /// <summary>
        /// Gets all the cases starting from the said date (00:00:00), no upper limit
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        Task<List<CableOwnerCase>> GetCasesFromDate(DateTime from, CancellationToken cancellation = default);

        /// <summary>
        /// Sends a notification through the case client.
        /// </summary>
        Task SendNotificationAsync(NotificationRequest notificationRequest, CancellationToken cancellation);
    }
}
