/*
 * Registers Serilog for the host after checking the configured log folder and creating it when it
 * is missing. The settings come from the Logs section. Each failed check throws before any logging
 * service is registered, so the host cannot start with an unusable log path. Console and file
 * output share one template.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace AlvoLor.Lam.Configurations;

public static class LemmyLoggingExtension
{
    public static IServiceCollection AddLemmyLogging(this IServiceCollection services, IConfiguration configuration)
    {
        // Get returns null when the Logs section is absent, and that null is turned into an
        // exception here.
        var logSettings = configuration.GetSection("Logs").Get<LogSettings>() 
                          ?? throw new Exception("Logs settings not found");
        
        if (string.IsNullOrEmpty(logSettings.LogPath))
            throw new Exception("Logs path not set");

        if (!Directory.Exists(logSettings.LogPath))
        {
            if (!FileHelpers.CheckIfWriteAccessToPath(logSettings.LogPath))
                throw new Exception("No write access to the log path");

            Log.Information("Log path doesn't exist, will create logs folder");
            Directory.CreateDirectory(logSettings.LogPath);
        }

        // Rolling by day puts the date into each file name before the extension and keeps at most
        // MaxLogInDays files. Each file is capped at 1 GiB (1,073,741,824 bytes). With
        // preserveStaticLogger set to false, this logger replaces the static Log used earlier in
        // this method.
        services.AddSerilog((sp, loggerConfiguration) =>
            {
                loggerConfiguration
                    .ReadFrom.Configuration(configuration)
                    .Enrich.FromLogContext()
                    .WriteTo.Console(outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss zzz} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}")
                    .WriteTo
                    .File(
                        path: Path.Combine(logSettings.LogPath, "log-.txt"),
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss zzz} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1_073_741_824,
                        rollingInterval: RollingInterval.Day,
                        retainedFileCountLimit: logSettings.MaxLogInDays
                    );
            },
            writeToProviders: true,
            preserveStaticLogger: false);

        return services;
    }
}
