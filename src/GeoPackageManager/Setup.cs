/*
 * Registers HandleGeoPackages as a scoped IGeoPackageHandler, so each scope has its own reader
 * cache; the configuration is not read.
 */
using AlvoLor.Application.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GeoPackageManager;

public static class Setup
{
    public static IServiceCollection AddGeoPackageManager(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IGeoPackageHandler, HandleGeoPackages>();
        return services;
    }
}
