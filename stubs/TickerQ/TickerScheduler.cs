// Stand-in for the TickerQ scheduler, which no package registry here serves: runs the
// [TickerFunction] methods of the host's assembly at the occurrences of their crons.

using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text;
using Cronos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TickerQ.DependencyInjection;
using TickerQ.Utilities.Base;
using TickerQ.Utilities.Interfaces;

namespace TickerQ;

public class TickerScheduler(
    IServiceProvider services,
    IConfiguration configuration,
    TickerOptionsBuilder options,
    ILogger<TickerScheduler> logger)
{
    private sealed record Function(string Name, string Cron, CronExpression? Schedule, MethodInfo Method);

    private readonly ConcurrentDictionary<string, string> _lastResults = new();
    private readonly ConcurrentDictionary<string, DateTime> _nextRuns = new();
    private SemaphoreSlim? _concurrency;
    private List<Function> _functions = [];

    public void Start(CancellationToken stopping)
    {
        _concurrency = new SemaphoreSlim(Math.Max(1, options.Scheduler.MaxConcurrency));
        _functions = FindFunctions(Assembly.GetEntryAssembly()!);
        foreach (var function in _functions)
        {
            if (function.Schedule is null)
            {
                logger.LogInformation("{Function} has no cron and is not scheduled", function.Name);
                continue;
            }

            _ = Task.Run(() => RunOnSchedule(function, stopping), stopping);
        }
    }

    private List<Function> FindFunctions(Assembly assembly)
    {
        return assembly.GetTypes()
            .SelectMany(type => type.GetMethods())
            .Select(method => (method, attribute: method.GetCustomAttribute<TickerFunctionAttribute>()))
            .Where(found => found.attribute is not null)
            .Select(found =>
            {
                var cron = ResolveCron(found.attribute!.CronExpression);
                var schedule = string.IsNullOrWhiteSpace(cron) ? null : CronExpression.Parse(cron, CronFormat.IncludeSeconds);
                return new Function(found.attribute.FunctionName, cron, schedule, found.method);
            })
            .ToList();
    }

    /// <summary>
    /// "%Section:Key%" is read from configuration; any other text is the cron itself.
    /// </summary>
    private string ResolveCron(string cronExpression)
    {
        if (cronExpression.Length > 2 && cronExpression.StartsWith('%') && cronExpression.EndsWith('%'))
        {
            return configuration[cronExpression[1..^1]] ?? string.Empty;
        }

        return cronExpression;
    }

    private async Task RunOnSchedule(Function function, CancellationToken stopping)
    {
        while (!stopping.IsCancellationRequested)
        {
            var next = function.Schedule!.GetNextOccurrence(DateTime.UtcNow);
            if (next is null)
            {
                return;
            }

            _nextRuns[function.Name] = next.Value;
            // Waits in steps of at most FallbackIntervalChecker, so the clock is read again now and
            // then.
            while (next.Value > DateTime.UtcNow)
            {
                var wait = next.Value - DateTime.UtcNow;
                var step = wait < options.Scheduler.FallbackIntervalChecker ? wait : options.Scheduler.FallbackIntervalChecker;
                await Task.Delay(step > TimeSpan.Zero ? step : TimeSpan.Zero, stopping);
            }

            // A run still going when the next occurrence comes is not started twice.
            await RunOnce(function, stopping);
        }
    }

    private async Task RunOnce(Function function, CancellationToken stopping)
    {
        await _concurrency!.WaitAsync(stopping);
        await using var scope = services.CreateAsyncScope();
        try
        {
            var job = ActivatorUtilities.CreateInstance(scope.ServiceProvider, function.Method.DeclaringType!);
            await (Task)function.Method.Invoke(job, [new TickerFunctionContext(), stopping])!;
            _lastResults[function.Name] = $"succeeded at {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
        }
        catch (Exception exception)
        {
            var thrown = exception is TargetInvocationException { InnerException: { } inner } ? inner : exception;
            _lastResults[function.Name] = $"failed at {DateTime.Now:yyyy-MM-dd HH:mm:ss}: {thrown.Message}";
            if (options.ExceptionHandlerType is { } handlerType)
            {
                var handler = (ITickerExceptionHandler)ActivatorUtilities.CreateInstance(scope.ServiceProvider, handlerType);
                await handler.HandleExceptionAsync(thrown, function.Name);
            }
            else
            {
                logger.LogError(thrown, "{Function} failed", function.Name);
            }
        }
        finally
        {
            _concurrency.Release();
        }
    }

    /// <summary>
    /// One plain page: each function with its cron, next run and last result.
    /// </summary>
    public string RenderDashboard()
    {
        var page = new StringBuilder("<!DOCTYPE html><html><head><title>Jobs</title></head><body>");
        page.Append($"<h1>Jobs on {WebUtility.HtmlEncode(options.Scheduler.NodeIdentifier)}</h1>");
        page.Append("<table border=\"1\"><tr><th>Function</th><th>Cron</th><th>Next run</th><th>Last result</th></tr>");
        foreach (var function in _functions)
        {
            var next = _nextRuns.TryGetValue(function.Name, out var nextRun) ? nextRun.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") : "not scheduled";
            var last = _lastResults.GetValueOrDefault(function.Name, "not run yet");
            page.Append($"<tr><td>{WebUtility.HtmlEncode(function.Name)}</td><td>{WebUtility.HtmlEncode(function.Cron)}</td>");
            page.Append($"<td>{next}</td><td>{WebUtility.HtmlEncode(last)}</td></tr>");
        }

        return page.Append("</table></body></html>").ToString();
    }
}
