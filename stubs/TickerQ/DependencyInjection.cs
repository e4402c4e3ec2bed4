// Stand-in for the TickerQ scheduler, which no package registry here serves: registration and
// start.

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using TickerQ.Utilities.Entities;
using TickerQ.Utilities.Interfaces;

namespace TickerQ.DependencyInjection;

public class TickerOptionsBuilder
{
    internal SchedulerOptions Scheduler { get; } = new();

    internal Type? ExceptionHandlerType { get; private set; }

    internal string? DashboardBasePath { get; set; }

    public TickerOptionsBuilder SetExceptionHandler<THandler>() where THandler : ITickerExceptionHandler
    {
        ExceptionHandlerType = typeof(THandler);
        return this;
    }

    public TickerOptionsBuilder ConfigureScheduler(Action<SchedulerOptions> configure)
    {
        configure(Scheduler);
        return this;
    }
}

public static class TickerQServiceExtensions
{
    public static IServiceCollection AddTickerQ(this IServiceCollection services, Action<TickerOptionsBuilder> configure)
    {
        var options = new TickerOptionsBuilder();
        configure(options);
        services.AddSingleton(options);
        services.AddSingleton<TickerScheduler>();
        return services;
    }

    /// <summary>
    /// Starts the jobs of the host's assembly and serves the dashboard, if one was added. The jobs
    /// stop when the application stops.
    /// </summary>
    public static IApplicationBuilder UseTickerQ(this IApplicationBuilder app)
    {
        var scheduler = app.ApplicationServices.GetRequiredService<TickerScheduler>();
        var lifetime = app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>();
        lifetime.ApplicationStarted.Register(() => scheduler.Start(lifetime.ApplicationStopping));

        var options = app.ApplicationServices.GetRequiredService<TickerOptionsBuilder>();
        if (options.DashboardBasePath is { } basePath)
        {
            app.Map(basePath, dashboard => dashboard.Run(context =>
            {
                context.Response.ContentType = "text/html; charset=utf-8";
                return context.Response.WriteAsync(scheduler.RenderDashboard());
            }));
        }

        return app;
    }
}
