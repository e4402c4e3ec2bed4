using AlvoLor.Application.Interfaces.Persistence;

namespace AlvoLor.Infrastructure.Persistence.Data;

/// <summary>
/// Runs a unit of work on the scoped LemmyDbContext in one database transaction.
/// </summary>
public class CommandContext(LemmyDbContext dbContext) : ICommandContext
{
    public async Task<Guid> BeginLemmyTransaction(CancellationToken cancellation)
    {
        var transaction = await dbContext.Database.BeginTransactionAsync(cancellation);
        return transaction.TransactionId;
    }

    public async Task SaveAndCommitTransaction(Guid transactionId, CancellationToken cancellation)
    {
        var transaction = dbContext.Database.CurrentTransaction;
        if (transaction?.TransactionId != transactionId)
        {
            throw new InvalidOperationException($"Transaction {transactionId} is not the open transaction.");
        }

        await dbContext.SaveChangesAsync(cancellation);
        await transaction.CommitAsync(cancellation);
        await transaction.DisposeAsync();
    }
}
