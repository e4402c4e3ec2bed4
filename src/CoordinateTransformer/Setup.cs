/*
 * Registers the coordinate transformer. It binds the "CoordinateSystemDefinitions" configuration
 * section to CoordinateSystemOptions, adds the repository as a singleton, and adds GeoTransformer
 * as the scoped IGeoTransformer.
 */
using CoordinateTransformer.Impl;
using CoordinateTransformer.Options;
using AlvoLor.Application.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CoordinateTransformer;

public static class Setup
{
    public static IServiceCollection AddCoordinateTransformer(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddOptions<CoordinateSystemOptions>()
            .Bind(configuration.GetSection("CoordinateSystemDefinitions"));

        // As a singleton, the definitions are parsed once, on first resolution, and an alias
        // cached during one request is seen by all others.
        services.AddSingleton<CoordinateSystemRepository>();
        services.AddScoped<IGeoTransformer, GeoTransformer>();

        return services;
    }
}
