/*
 * Runs the registered configuration validator once and logs every finding. It then returns the
 * number of errors, so warnings are printed but not counted.
 */
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Responses;
using Serilog;

namespace AlvoLor.Lam.Helper;

public static class ValidateSettings
{
    public static async Task<int> RunSettingsValidation(WebApplication host)
    {
        Log.Information("Running settings validator. This might take a few seconds ...");
        
        // The handler is resolved from a new scope, so its scoped dependencies are available here
        // and are disposed when the method returns.
        using var scope = host.Services.CreateScope();
        var configurationHandler = scope.ServiceProvider.GetRequiredService<IValidateConfigurationsHandler>();
        var validationResult = await configurationHandler.Handle(CancellationToken.None);
        
        if (validationResult.Count > 0)
        {
            PrettyPrintResults(validationResult);
        }
        
        // Only entries that are not warnings count. For example, three findings with one warning
        // return 2, and findings that are all warnings return 0.
        var foundErrors = validationResult.Where(x => !x.Warning).ToList();
        if (foundErrors.Count == 0)
        {
            Log.Information("Settings validation completed. All good");
            return 0;
        }

        Log.Information("Settings validation completed. Some issues found");
        return foundErrors.Count;
    }

    private static void PrettyPrintResults(IList<ConfigurationValidationError> configurationValidationErrors)
    {
        Log.Warning("The following settings may be invalid:");
        foreach (var error in configurationValidationErrors)
        {
            Log.Warning(error.Warning ? $"  [Warning]: {error.Name} - {error.Message}" : $"  [Error]:   {error.Name} - {error.Message}");
        }
    }
}
