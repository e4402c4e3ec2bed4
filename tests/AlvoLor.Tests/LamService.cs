/*
 * Starts a test copy of the Lam service next to a local Lk API server and gives tests ways to
 * drive it and inspect the results. StartAsync first writes the Lk data file and starts the Lk
 * server. It then writes settings that point at that server and builds the service through
 * WebApplicationFactory. Before returning, it migrates the database and fails on any configuration
 * error that is not a warning. Tests then run job handlers one scope at a time, list files under
 * the gis-data folder and read the SQLite database directly. DisposeAsync shuts both hosts down.
 */
using System.Text.Json.Nodes;
using AlvoLor.Application.Interfaces.Common;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Infrastructure.Interfaces;
using AlvoLor.Lam.Scheduler;
using LkApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace AlvoLor.Tests;

/// <summary>
/// The Lam service as its Program builds it, on settings in a temp folder, against the Lk API
/// stand-in on a free loopback port.
/// </summary>
public sealed class LamService : IAsyncDisposable
{
    /// <summary>
    /// WebApplicationFactory takes a type from the service's assembly to find its entry point, and
    /// ScheduledJobExceptionHandler fills that role here.
    /// </summary>
    private readonly WebApplicationFactory<ScheduledJobExceptionHandler> _factory;
    private readonly WebApplication _lkApi;

    /// <summary>
    /// Private, so every instance comes from StartAsync, already migrated and validated.
    /// </summary>
    private LamService(string root, WebApplication lkApi, WebApplicationFactory<ScheduledJobExceptionHandler> factory)
    {
        Root = root;
        _lkApi = lkApi;
        _factory = factory;
    }

    public string Root { get; }

    public string GisFolder => Path.Combine(Root, "gis-data");

    /// <summary>
    /// Resolved from the Lk server's own services, not from the Lam service's container.
    /// </summary>
    public LkState Lk => _lkApi.Services.GetRequiredService<LkState>();

    /// <summary>
    /// Reads sample-data.json from the test output folder; AsObject throws if the file's root is
    /// not a JSON object.
    /// </summary>
    public static JsonObject SampleLkData() =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.json")))!.AsObject();

    /// <summary>
    /// With utcNow, the service's clock (IDateTimeProvider) stands still at that time.
    /// </summary>
    public static async Task<LamService> StartAsync(JsonObject? lkData = null, Action<JsonObject>? changeSettings = null, DateTime? utcNow = null)
    {
        // A fresh temp folder per start keeps each test's settings, files and database apart.
        var root = Directory.CreateTempSubdirectory("lam-").FullName;
        var dataFile = Path.Combine(root, "lk-data.json");
        File.WriteAllText(dataFile, (lkData ?? SampleLkData()).ToJsonString());
        // Port 0 lets the OS choose a free port, so the real address is only known from Urls after
        // StartAsync.
        var lkApi = LkApiServer.Build(["--urls", "http://127.0.0.1:0", "--data", dataFile]);
        await lkApi.StartAsync();

        Directory.CreateDirectory(Path.Combine(root, "gis-data"));
        var settings = WriteSettings(root, lkApi.Urls.First() + "/", changeSettings);
        var factory = new WebApplicationFactory<ScheduledJobExceptionHandler>()
            .WithWebHostBuilder(host =>
            {
                // The service reads its settings folder from this key, taking the path
                // WriteSettings returns.
                host.UseSetting("settings", settings);
                if (utcNow is { } now)
                {
                    // Test services are added after the service's own registrations, so resolving
                    // IDateTimeProvider yields this fixed clock.
                    host.ConfigureTestServices(services => services.AddSingleton<IDateTimeProvider>(new FixedClock(now)));
                }
            });
        var service = new LamService(root, lkApi, factory);

        // The first use of factory.Services builds the host; the schema is created here before any
        // test job runs.
        using var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IPersistenceMigrator>().Migrate();
        var errors = await scope.ServiceProvider.GetRequiredService<IValidateConfigurationsHandler>().Handle(CancellationToken.None);
        // Warnings are tolerated, but any other validation error fails the test at start.
        Assert.Empty(errors.Where(e => !e.Warning));
        return service;
    }

    /// <summary>
    /// All sections go in lam-settings.json; the other files the service requires are empty.
    /// </summary>
    public static string WriteSettings(string root, string lkBaseUrl, Action<JsonObject>? changeSettings = null)
    {
        var settings = Path.Combine(root, "settings");
        Directory.CreateDirectory(settings);
        var all = new JsonObject
        {
            ["Lam"] = new JsonObject { ["GisFolder"] = Path.Combine(root, "gis-data"), ["MaxParallelization"] = 2 },
            ["Lk"] = new JsonObject
            {
                ["BaseUrl"] = lkBaseUrl, ["ApiVersionPath"] = "v1", ["ApiUsername"] = "cable-owner", ["ApiPassword"] = "change-me",
                ["ApiKey"] = "7d3c5a3e-9b1f-4c2e-8a6d-2f4b9e1c0a57",
            },
            ["Database"] = new JsonObject { ["DbPath"] = Path.Combine(root, "db", "lemmy.db") },
            ["CaseHandling"] = new JsonObject { ["CaseStartDate"] = "2026-01-01", ["ReplyCommentDefault"] = "No cables here." },
            ["Logs"] = new JsonObject { ["LogPath"] = Path.Combine(root, "logs") },
        };
        // Runs on the whole tree before it is written, so a test can override, add or remove any
        // section.
        changeSettings?.Invoke(all);
        File.WriteAllText(Path.Combine(settings, "lam-settings.json"), all.ToJsonString());
        // Each is written as an empty JSON object rather than a zero-length file, so it still
        // parses.
        foreach (var file in new[] { "lk-settings.json", "db.json", "jobs.json", "case-handling.json", "logs.json" })
        {
            File.WriteAllText(Path.Combine(settings, file), "{}");
        }

        return settings;
    }

    /// <summary>
    /// Runs one job's handler in a scope of its own, as the scheduler does.
    /// </summary>
    public async Task<T> Run<THandler, T>(Func<THandler, Task<T>> handle) where THandler : notnull
    {
        // The async scope disposes the handler's scoped services only after its task completes.
        await using var scope = _factory.Services.CreateAsyncScope();
        return await handle(scope.ServiceProvider.GetRequiredService<THandler>());
    }

    /// <summary>
    /// Adapts a handler with no result to the generic overload by returning a dummy 0.
    /// </summary>
    public Task Run<THandler>(Func<THandler, Task> handle) where THandler : notnull =>
        Run<THandler, int>(async handler => { await handle(handler); return 0; });

    public Task<int> SyncAreas() => Run<ISyncAreaOfInterestHandler, int>(h => h.Handle(CancellationToken.None));

    public Task<int> CheckApprovals() => Run<ICheckApprovalAreaOfInterestHandler, int>(h => h.Handle(CancellationToken.None));

    public Task AnswerCases() => Run<IAnswerCasesHandler>(h => h.Handle(CancellationToken.None));

    /// <summary>
    /// Returns bare file names; Directory.GetFiles throws if the subfolder does not exist.
    /// </summary>
    public string[] Files(string folder) =>
        Directory.GetFiles(Path.Combine(GisFolder, folder)).Select(Path.GetFileName).ToArray()!;

    /// <summary>
    /// File.Copy without overwrite throws if the watch folder already holds that name.
    /// </summary>
    public void DropInWatch(string fileName, string source = "cable-area.gpkg") =>
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", source), Path.Combine(GisFolder, "watch", fileName));

    /// <summary>
    /// A query straight on the service's database, to see what the jobs stored.
    /// </summary>
    public List<object[]> Query(string sql, params (string Name, object Value)[] parameters) =>
        Query(Path.Combine(Root, "db", "lemmy.db"), sql, parameters);

    public static List<object[]> Query(string database, string sql, params (string Name, object Value)[] parameters)
    {
        // Pooling=False means closing the connection releases the database file, so no pooled
        // connection keeps it open.
        using var connection = new SqliteConnection($"Data Source={database};Pooling=False");
        connection.Open();
        using var command = new SqliteCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            // Fills the row in column order, with DBNull.Value for SQL nulls.
            reader.GetValues(row);
            rows.Add(row);
        }

        return rows;
    }

    public async ValueTask DisposeAsync()
    {
        // The Lam service is stopped before the Lk server it was set up to call.
        await _factory.DisposeAsync();
        await _lkApi.DisposeAsync();
    }
}
