/*
 * Checks the remote service's health and returns a bool.
 */
namespace AlvoLor.Application.Interfaces.EllaClients
{
    public interface ISolveRexHealthClient
    {
        Task<bool> CheckHealth(CancellationToken ct = default);
    }
}
