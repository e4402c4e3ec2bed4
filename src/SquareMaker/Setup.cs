/*
 * Registers the square-making service with dependency injection, so code that asks for ISquarify
 * receives a Squarify.
 */
using AlvoLor.Application.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SquareMaker;

public static class Setup
{
    public static IServiceCollection AddSquareMaker(this IServiceCollection services, IConfiguration configuration)
    {
        // Scoped lifetime gives one instance per service scope.
        _ = services.AddScoped<ISquarify, Squarify>();

        return services;
    }
}
