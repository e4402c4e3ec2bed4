/*
 * Persists ProcessingCase records. Lookup by case number returns null when absent, and Update and
 * RemoveProcessingCase are synchronous.
 */
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Interfaces.Persistence
{
    public interface IProcessingCaseRepository
    {
        Task<List<ProcessingCase>> GetAllAsync(CancellationToken ct);

        Task<ProcessingCase?> GetByCaseNumberAsync(string caseNumber, CancellationToken ct);

        Task<ProcessingCase> AddAsync(ProcessingCase processingCase, CancellationToken ct);

        void Update(ProcessingCase processingCase);

        void RemoveProcessingCase(ProcessingCase processingCase);
    }
}
