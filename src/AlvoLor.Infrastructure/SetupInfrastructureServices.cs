/*
 * Registers the infrastructure layer with dependency injection: a scoped SQLite LemmyDbContext,
 * the FluentMigrator runner pointed at the same database file, three named HTTP clients that share
 * the LkSettings base address, and scoped clients and repositories. The database path is read from
 * DatabaseSettings when a context or runner is built, not at registration, and both places resolve
 * it the same way so migrations and queries hit one file. Because the lifetimes are scoped, every
 * repository resolved in one scope shares one context and its pending changes.
 */
using System.Reflection;
using FluentMigrator.Runner;
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.Common;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Domain.Common;
using AlvoLor.Infrastructure.Common;
using AlvoLor.Infrastructure.HttpClients;
using AlvoLor.Infrastructure.Impl;
using AlvoLor.Infrastructure.Interfaces;
using AlvoLor.Infrastructure.Persistence.Data;
using AlvoLor.Infrastructure.Persistence.Repository;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AlvoLor.Infrastructure;

public static class SetupInfrastructureServices
{
    public static IServiceCollection AddInfrastructure(
        this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IPersistenceMigrator, PersistenceMigrator>();
        // DB
        services.AddDbContext<LemmyDbContext>((sp, options) =>
        {
            var dbSettings = sp.GetRequiredService<IOptions<DatabaseSettings>>().Value;
            // A relative DbPath is resolved against the current working directory, e.g.
            // "data/app.db" run from "/srv" becomes "/srv/data/app.db". Its folder "/srv/data" is
            // created below when missing, because SQLite creates the database file but not its
            // parent directories.
            var dbPath = Path.GetFullPath(dbSettings.DbPath);
            var directory = Path.GetDirectoryName(dbPath);
            // GetDirectoryName gives null for a root path, and the whitespace check skips that
            // case.
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            options.UseSqlite($"Data Source={dbPath}");
        }, ServiceLifetime.Scoped);
        services.AddScoped<ICommandContext, CommandContext>();
        // Register FluentMigrator runner and migrations
        services
            .AddFluentMigratorCore()
            .ConfigureRunner(rb => rb
                .AddSQLite()
                .WithGlobalConnectionString(sp =>
                {
                    var databaseSettings = sp.GetRequiredService<IOptions<DatabaseSettings>>().Value;
                    // This must stay in step with the DbContext path above, or migrations would
                    // run against a different file than the one queried.
                    var dbPath = Path.GetFullPath(databaseSettings.DbPath);
                    var directory = Path.GetDirectoryName(dbPath);
                    if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    return $"Data Source={dbPath}";
                })
                // Where to find your migration classes (auto-discovers attributed migrations)
                .ScanIn(typeof(SetupInfrastructureServices).Assembly).For.Migrations()
            )
            .AddLogging(lb => lb.AddFluentMigratorConsole());
        services.AddScoped<IMigrationRunner, MigrationRunner>();
        
        // One LkIdentity instance is shared by every scope for the life of the container.
        services.AddSingleton(new LkIdentity());
        services.AddHttpClient(Constants.LkHttpClientName, (serviceProvider, httpClient) => {
            var lkSettings = serviceProvider.GetRequiredService<IOptions<LkSettings>>().Value;
            // BaseUrl must be an absolute URI, otherwise the Uri constructor throws when a client
            // of this name is created.
            httpClient.BaseAddress = new Uri(lkSettings.BaseUrl);
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        });
        
        // Uses the same configuration as the client above under a different name, so code that
        // asks for this name gets its own named client.
        services.AddHttpClient(Constants.LkAuthHttpClientName, (serviceProvider, httpClient) => {
            var lkSettings = serviceProvider.GetRequiredService<IOptions<LkSettings>>().Value;
            httpClient.BaseAddress = new Uri(lkSettings.BaseUrl);
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        });
        
        services.AddHttpClient(Constants.LkHealthCheckClientName, (serviceProvider, httpClient) => {
            var lkSettings = serviceProvider.GetRequiredService<IOptions<LkSettings>>().Value;
            httpClient.BaseAddress = new Uri(lkSettings.BaseUrl);
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        });

        services.AddScoped<IDateTimeProvider, DateTimeProvider>();
        services.AddScoped<ISolveRexCaseClient, SolveRexCaseClient>();
        services.AddScoped<ISolveRexAreaClient, SolveRexAreaClient>();
        services.AddScoped<ISolveRexHealthClient, SolveRexHealthClient>();
        services.AddScoped<IEllaValidationClient, SolveRexValidationClient>();
        services.AddScoped<ICaseRepository, CaseRepository>();
        services.AddScoped<IAreaOfInterestRepository, AreaOfInterestRepository>();
        services.AddScoped<IStagingAreaOfInterestRepository, StagingAreaOfInterestRepository>();
        services.AddScoped<IProcessingCaseRepository, ProcessingCaseRepository>();
        services.AddScoped<IDbValidator, DbValidator>();
        // Returns the collection so further registration calls can be chained.
        return services;
    }
}
