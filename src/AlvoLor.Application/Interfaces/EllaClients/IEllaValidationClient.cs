/*
 * Reports whether logging in to Lk succeeds, returning a bool.
 */
namespace AlvoLor.Application.Interfaces.EllaClients
{
    public interface IEllaValidationClient
    {
        Task<bool> ValidateLoginAsync();
    }
}
