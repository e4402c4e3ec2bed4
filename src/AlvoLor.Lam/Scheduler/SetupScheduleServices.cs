/*
 * Registers the TickerQ scheduler with its exception handler, concurrency and node settings, and a
 * dashboard.
 */
using TickerQ.Dashboard.DependencyInjection;
using TickerQ.DependencyInjection;
using TickerQ.Utilities.Entities;

namespace AlvoLor.Lam.Scheduler;

public static class SetupScheduleServices
{
    public static IServiceCollection AddSchedulerServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddTickerQ(options =>
        {
            // Exceptions thrown by job functions, such as a handler failure in SystemCleanJob, go
            // to this handler.
            options.SetExceptionHandler<ScheduledJobExceptionHandler>();
            
            options.ConfigureScheduler(schedulerOptions =>
            {
                // This limit lets unrelated jobs overlap. The SyncGate lease is what keeps the
                // gated jobs from running together.
                schedulerOptions.MaxConcurrency = 5; // 5 concurrent jobs
                schedulerOptions.NodeIdentifier = Environment.MachineName;
                schedulerOptions.FallbackIntervalChecker = TimeSpan.FromHours(1); // Check if there are any missed jobs every hour.
            });
            
            options.AddDashboard(dashboardOptions =>
            {
                // The dashboard is served under /tickerq.
                dashboardOptions.SetBasePath("/tickerq");
            });
        });
        
        return services;
    }
}
