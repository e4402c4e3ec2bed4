/*
 * Defines the case-answering job, run with only a cancellation token.
 */
using AlvoLor.Application.Requests;
using AlvoLor.Domain.Models.Case;

namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface IAnswerCasesHandler
    {
        Task Handle(CancellationToken ct);
    }
}
