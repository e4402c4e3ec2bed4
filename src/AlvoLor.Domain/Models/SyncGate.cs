namespace AlvoLor.Domain.Models;

/// <summary>
/// The gate the scheduled jobs share, so that only one of them works on the database and Lk at a
/// time. A lease holds the gate until it is disposed.
/// </summary>
public class SyncGate
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// Returns a lease at once, or null when another job holds the gate.
    /// </summary>
    public async Task<IAsyncDisposable?> TryAcquireAsync(CancellationToken cancellationToken)
    {
        return await _semaphore.WaitAsync(0, cancellationToken) ? new Lease(_semaphore) : null;
    }

    /// <summary>
    /// Waits until the gate is free and returns a lease.
    /// </summary>
    public async Task<IAsyncDisposable> WaitAsync(CancellationToken cancellationToken)
    {
        await _semaphore.WaitAsync(cancellationToken);
        return new Lease(_semaphore);
    }

    private sealed class Lease(SemaphoreSlim semaphore) : IAsyncDisposable
    {
        public ValueTask DisposeAsync()
        {
            semaphore.Release();
            return ValueTask.CompletedTask;
        }
    }
}
