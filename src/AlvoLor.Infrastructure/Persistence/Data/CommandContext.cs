/*
 * Runs a unit of work in one transaction on the scoped LemmyDbContext: BeginLemmyTransaction opens
 * it, then SaveAndCommitTransaction saves tracked changes, commits and disposes it, so the calls
 * must come in that order on the same context.
 */
using AlvoLor.Application.Interfaces.Persistence;

namespace AlvoLor.Infrastructure.Persistence.Data;

/// <summary>
/// Runs a unit of work on the scoped LemmyDbContext in one database transaction.
/// </summary>
public class CommandContext : ICommandContext
{
    private readonly LemmyDbContext _dbContext;

    public CommandContext(LemmyDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Guid> BeginLemmyTransaction(CancellationToken cancellation)
    {
        var transaction = await _dbContext.Database.BeginTransactionAsync(cancellation);
        return transaction.TransactionId;
    }

    public async Task SaveAndCommitTransaction(Guid transactionId, CancellationToken cancellation)
    {
        // Takes the context's open transaction rather than one found by transactionId.
        var transaction = _dbContext.Database.CurrentTransaction!;
        await _dbContext.SaveChangesAsync(cancellation);
        await transaction.CommitAsync(cancellation);
        await transaction.DisposeAsync();
    }
}
