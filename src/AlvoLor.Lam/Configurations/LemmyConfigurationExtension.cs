using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace AlvoLor.Lam.Configurations;

public static class LemmyConfigurationExtension
{
    /// <summary>
    /// Add all json settings files needed to control the lam-cron job.
    /// </summary>
    /// 'settingsBaseLocation' will set the path where we expect to find the setting files.
    /// 'optional' means that each setting path, like for example 'case-handling.json' doesn't need to exist,
    /// so the file is optional no errors will arise in case a missing file is missing.
    /// 'reloadOnChange' means that a setting file will be automatically reloaded if the underlying file changes.
    public static IConfigurationBuilder AddSettingJsonFiles(
        this IConfigurationBuilder configuration,
        IHostEnvironment environment,
        string settingsBaseLocation,
        bool optional = false,
        bool reloadOnChange = true)
    {
        Log.Information("Adding settings from base location: " + settingsBaseLocation);
        Log.Information("Final path for lam-settings: " + Path.Combine(settingsBaseLocation, "lam-settings.json"));
        
        // The sources are added in order, so a later file overrides the same keys from an earlier
        // one, and environment variables override all of the files.
        return configuration
            .AddJsonFile(Path.Combine(settingsBaseLocation, "lam-settings.json"), optional, reloadOnChange)
            .AddJsonFile(Path.Combine(settingsBaseLocation, "lk-settings.json"), optional, reloadOnChange)
            .AddJsonFile(Path.Combine(settingsBaseLocation, "db.json"), optional, reloadOnChange)
            .AddJsonFile(Path.Combine(settingsBaseLocation, "jobs.json"), optional, reloadOnChange)
            .AddJsonFile(Path.Combine(settingsBaseLocation, "case-handling.json"), optional, reloadOnChange)
            .AddJsonFile(Path.Combine(settingsBaseLocation, "coordinate-definition.json"), true, reloadOnChange)
            .AddJsonFile(Path.Combine(settingsBaseLocation, "logs.json"), optional, reloadOnChange)
            .AddEnvironmentVariables();
    }
}
