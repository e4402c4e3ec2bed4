/*
 * Runs the built service as a child dotnet process to check its settings validation, and checks
 * SyncGate, which gives no second lease while one is held.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using AlvoLor.Domain.Models;
using AlvoLor.Lam.Scheduler;

namespace AlvoLor.Tests;

public class HostTests
{
    [Fact]
    public async Task ValidateSettings_EndsWithTheErrorCountAndNamesTheFaultySettings()
    {
        var root = Directory.CreateTempSubdirectory("lam-").FullName;
        Directory.CreateDirectory(Path.Combine(root, "gis-data"));
        // Four faulty settings: an unknown coordinate system, a short API key, a cron that is not
        // one, and an empty start date.
        var settings = LamService.WriteSettings(root, "http://127.0.0.1:9/", all =>
        {
            all["Lam"]!["CoordinateSystem"] = "EPSG:9999";
            all["Lk"]!["ApiKey"] = "too-short";
            all["Jobs"] = new JsonObject { ["FetchCasesCron"] = "every minute" };
            all["CaseHandling"]!["CaseStartDate"] = "";
        });
        // With --validate=settings the process checks the settings and exits, and the test reads
        // all its output.
        var start = new ProcessStartInfo("dotnet", [typeof(ScheduledJobExceptionHandler).Assembly.Location, "--settings", settings, "--validate=settings"])
        {
            WorkingDirectory = root,
            RedirectStandardOutput = true,
        };

        using var lam = Process.Start(start)!;
        var output = await lam.StandardOutput.ReadToEndAsync();
        await lam.WaitForExitAsync();

        // The exit code is the number of errors, and each faulty setting gets its own Error line.
        Assert.Equal(4, lam.ExitCode);
        Assert.All(new[] { "CoordinateSystem", "ApiKey", "FetchCasesCron", "CaseStartDate" },
            name => Assert.Contains($"[Error]:   {name} - ", output));
    }

    [Fact]
    public async Task SyncGate_GivesNoLeaseWhileAnotherJobHoldsTheGate()
    {
        var gate = new SyncGate();

        // WaitAsync waits for the gate and gives a lease. While the gate is held, TryAcquireAsync
        // gives null instead of waiting.
        var held = await gate.WaitAsync(CancellationToken.None);
        Assert.Null(await gate.TryAcquireAsync(CancellationToken.None));
        var waiting = gate.WaitAsync(CancellationToken.None);
        Assert.False(waiting.IsCompleted);

        // Disposing the lease frees the gate and hands it to the waiting caller, so inside that
        // using the gate is still held.
        await held.DisposeAsync();
        await using (await waiting)
        {
            Assert.Null(await gate.TryAcquireAsync(CancellationToken.None));
        }

        await using var free = await gate.TryAcquireAsync(CancellationToken.None);
        Assert.NotNull(free);
    }
}
