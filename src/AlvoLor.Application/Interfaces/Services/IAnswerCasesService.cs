/*
 * Defines the service contract for answering cases: fetching cases, taking or releasing them for a
 * recipient, matching a recipient's named areas against a case's geometry, replying, and
 * persisting processing cases. Converted cases are saved inside a transaction whose Guid comes
 * from BeginLemmyTransaction and is handed back to SaveAndCommitTransaction.
 */
using AlvoLor.Application.Requests;
using AlvoLor.Application.Responses;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Models.Case;
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Interfaces.Services
{
    public interface IAnswerCasesService
    {
        string GetFeatureCollectionGeoJson(CableOwnerCase c);
        string GetActionForCaseResponse(string caseType);
        string GetCommentForCaseResponse(string caseType);
        Task TakeCaseForRecipient(string caseId, Guid RecipientId, CancellationToken ct);
       Task UntakeCaseForRecipient(string caseNumber, Guid recipientId, CancellationToken ct);
        Task<List<ProcessingCase>> GetProcessingCases(CancellationToken ct);
        Task<List<CableOwnerCase>> GetCasesFromLK(CancellationToken ct);
        Task ReplyToCase(string caseId, string areaType, Guid recipientId, CaseReplyRequest replyRequest, CancellationToken ct);
        /// <summary>
        /// Turns a feature collection GeoJSON string, the same type GetFeatureCollectionGeoJson
        /// returns, into the geometry list that CheckForIntersection tests against an area.
        /// </summary>
        List<Geometry> ConvertToGeometries(string featureCollectionGeoJson);
        List<string> GetMatchedAreaNamesFromRecipient(CableOwnerCaseRecipient recipient);
        Task<AreaOfInterest> GetArea(string areaName, CancellationToken ct);
        bool CheckForIntersection(AreaOfInterest areaOfInterest, List<Geometry> convertedGeometries);
        Task ReplyForCaseRecipientWhenNoMatchesFound(ProcessingCase processingCase, ProcessingCaseRecipient recipient, CancellationToken ct);
        Task ConvertToAndSaveLemmyCase(ProcessingCase processingCase, CancellationToken ct);
        /// <summary>
        /// The returned Guid is the transactionId that SaveAndCommitTransaction later takes.
        /// </summary>
        Task<Guid> BeginLemmyTransaction(CancellationToken ct);
        Task SaveAndCommitTransaction(Guid transactionId, CancellationToken ct);
        Task SaveProcessingCase(ProcessingCase processingCase, CancellationToken ct);
        void RemoveProcessingCase(ProcessingCase processingCase);
    }
}
