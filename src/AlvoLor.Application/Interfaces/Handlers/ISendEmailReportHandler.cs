/*
 * Defines the email report job, run with a cancellation token.
 */
namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface ISendEmailReportHandler
    {
        Task Handle(CancellationToken ct);
    }
}
