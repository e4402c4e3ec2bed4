// Stand-in for the TickerQ scheduler, which no package registry here serves: the dashboard
// options. The page itself is one plain list of the jobs (TickerScheduler.RenderDashboard).

using TickerQ.DependencyInjection;

namespace TickerQ.Dashboard.DependencyInjection;

public class DashboardOptions
{
    internal string BasePath { get; private set; } = "/tickerq";

    public DashboardOptions SetBasePath(string basePath)
    {
        BasePath = basePath;
        return this;
    }
}

public static class DashboardExtensions
{
    public static TickerOptionsBuilder AddDashboard(this TickerOptionsBuilder builder, Action<DashboardOptions> configure)
    {
        var options = new DashboardOptions();
        configure(options);
        builder.DashboardBasePath = options.BasePath;
        return builder;
    }
}
