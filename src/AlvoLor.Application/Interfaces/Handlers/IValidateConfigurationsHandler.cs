/*
 * Defines configuration validation, returning every error found; an empty list means none.
 */
using AlvoLor.Application.Responses;

namespace AlvoLor.Application.Interfaces.Handlers
{
    public interface IValidateConfigurationsHandler
    {
        Task<IList<ConfigurationValidationError>> Handle(CancellationToken cancellationToken);
    }
}
