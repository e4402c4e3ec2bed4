/*
 * Begins a transaction and returns a Guid that SaveAndCommitTransaction must receive to commit it.
 */
namespace AlvoLor.Application.Interfaces.Persistence
{
    public interface ICommandContext
    {
        Task<Guid> BeginLemmyTransaction(CancellationToken cancellation);

        Task SaveAndCommitTransaction(Guid transactionId, CancellationToken cancellation);
    }
}
