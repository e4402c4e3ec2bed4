/*
 * Defines the case-clearing job, which returns an int.
 */
namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface IClearCasesHandler
    {
        Task<int> Handle(CancellationToken ct);
    }
}
