/*
 * Registers CronValidator as ICronValidator, one instance per scope; resolving it needs an
 * IDateTimeProvider registered in the same container.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using AlvoLor.Application.Interfaces;

namespace CronValidator;

public static class Setup
{
    public static IServiceCollection AddCronValidator(this IServiceCollection services, IConfiguration configuration)
	{
		services.AddScoped<ICronValidator, CronValidator>();
		return services;
	}
}
