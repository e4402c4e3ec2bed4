// Stand-in for the Lk integration API, which can't be had here. It keeps its state in memory,
// reads its account, organization, administrators' answers and cases from the JSON file given with
// --data, and prints one line for each call it handles.

using System.Text.Json.Nodes;

namespace LkApi;

public static class LkApiServer
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json");
        var state = new LkState(JsonNode.Parse(File.ReadAllText(dataFile), LkState.NodeOptions)!.AsObject());

        builder.Services.AddSingleton(state);
        var app = builder.Build();
        var version = app.Configuration["version"] ?? "v1";

        app.MapGet("/healthz", () => Results.Ok());

        // Every call but the login and the health check needs a token that the login issued.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? string.Empty;
            var token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", string.Empty);
            if (path.EndsWith("/api-auth") || path == "/healthz" || state.HasToken(token))
            {
                await next();
                return;
            }

            Log($"{context.Request.Method} {path}: refused, no valid token");
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        });

        var api = app.MapGroup($"/{version}");
        api.MapPost("/api-auth", (JsonObject login) =>
        {
            var token = state.Login(login);
            Log(token is null ? "login refused" : "login accepted, token issued");
            return token is null
                ? Results.Unauthorized()
                : Results.Json(new { accessToken = token, tokenType = "Bearer", expiresIn = 3600 });
        });
        api.MapGet("/user/organization", () =>
        {
            Log($"organization {state.OrganizationId} given");
            return Results.Json(new[] { state.OrganizationId });
        });
        api.MapPost("/organization/notification", (JsonObject notification) =>
        {
            state.Notifications.Add(notification);
            Log($"notification recorded: {Text(notification, "header")}");
            return Results.Ok();
        });

        MapAreas(api, state);
        MapCases(api.MapGroup("/organization/{organizationId:guid}"), state);
        return app;
    }

    private static void MapAreas(RouteGroupBuilder api, LkState state)
    {
        api.MapPost("/area-staging", (JsonObject request) =>
        {
            var area = state.AddArea(Text(request, "name"));
            var status = state.Stage(area, request["geometries"]!.ToJsonString());
            Log($"area '{area.Name}' created as {area.Id}: {status}");
            return Results.Json(new { areaId = area.Id, status });
        });
        api.MapPut("/area-staging", (JsonObject request) =>
        {
            if (!state.Areas.TryGetValue(Guid.Parse(Text(request, "areaId")), out var area))
            {
                Log("update of an unknown area refused");
                return Results.NotFound();
            }

            var status = state.Stage(area, request["geometries"]!.ToJsonString());
            Log($"area '{area.Name}' ({area.Id}) updated: {status}");
            return Results.Json(new { status });
        });
        api.MapDelete("/area-staging/{id:guid}", (Guid id) => WithArea(state, id, area =>
        {
            area.DeletionRequested = true;
            Log($"deletion of area '{area.Name}' ({id}) requested");
            return Results.Ok();
        }));
        api.MapPut("/area-staging/{id:guid}/swap", (Guid id) => WithArea(state, id, area =>
        {
            area.Swap();
            Log($"area '{area.Name}' ({id}) swapped, its staged geometry is live");
            return Results.Ok();
        }));
        api.MapGet("/area-staging/{id:guid}/is-swap-approved", (Guid id) => WithArea(state, id, area =>
        {
            var answer = state.AdministratorAnswer(area.Name);
            Log($"swap of area '{area.Name}' ({id}): {answer}");
            return Results.Json(answer);
        }));
        api.MapGet("/area-staging/{id:guid}/is-delete-approved", (Guid id) => WithArea(state, id, area =>
        {
            var answer = area.DeletionRequested ? state.AdministratorAnswer(area.Name) : "NotApplicable";
            Log($"deletion of area '{area.Name}' ({id}): {answer}");
            return Results.Json(answer);
        }));
        api.MapGet("/organization/{organizationId:guid}/area/affected/by-name", (Guid organizationId, string areaName) =>
        {
            var areas = state.Areas.Values.Where(a => a.Name == areaName).ToList();
            Log($"{areas.Count} area(s) named '{areaName}' listed");
            return Results.Json(areas.Select(a => new { id = a.Id, name = a.Name, geometry = a.LiveGeometry ?? string.Empty, areaType = "Affected" }));
        });
        api.MapDelete("/organization/{organizationId:guid}/area/{id:guid}", (Guid organizationId, Guid id) =>
            WithArea(state, id, area =>
            {
                state.Areas.Remove(id);
                Log($"area '{area.Name}' ({id}) removed");
                return Results.Ok();
            }));
    }

    private static void MapCases(RouteGroupBuilder organization, LkState state)
    {
        organization.MapGet("/cableownercasefilter", (DateTime from, string status) =>
        {
            var cases = state.CasesToConfirm().Where(c => Created(c) >= from.Date).ToList();
            Log($"{cases.Count} case(s) to confirm from {from:yyyy-MM-dd} given");
            return Results.Json(cases);
        });
        organization.MapGet("/cableOwnerCases/ToConfirm/after/{caseNumber}/{limit:int}", (string caseNumber, int limit) =>
        {
            var previous = state.Cases.FirstOrDefault(c => Text(c, "caseNumber") == caseNumber);
            if (previous is null)
            {
                Log($"cases after unknown case {caseNumber} refused");
                return Results.NotFound();
            }

            var cases = state.CasesToConfirm().Where(c => Created(c) > Created(previous)).Take(limit).ToList();
            Log($"{cases.Count} case(s) to confirm after {caseNumber} given");
            return Results.Json(cases);
        });

        var recipient = organization.MapGroup("/cableOwnerCase/{caseNumber}/{areaType}/caseRecipient/{recipientId}");
        recipient.MapPost("/take", (string caseNumber, string recipientId) =>
            WithRecipient(state, caseNumber, recipientId, answer =>
            {
                answer.Taken = true;
                Log($"case {caseNumber} taken for recipient {recipientId}");
                return Results.Ok();
            }));
        recipient.MapPost("/manual-review", (string caseNumber, string recipientId) =>
            WithRecipient(state, caseNumber, recipientId, answer =>
            {
                answer.Taken = false;
                answer.Outcome = "manual review";
                Log($"case {caseNumber} handed to manual review for recipient {recipientId}");
                return Results.Ok();
            }));
        recipient.MapPost("/reply", (string caseNumber, string recipientId, JsonObject reply) =>
            WithRecipient(state, caseNumber, recipientId, answer =>
            {
                var measure = reply["action"]!.AsArray().Select(a => a!.GetValue<string>()).ToList();
                answer.Outcome = $"replied: {string.Join(", ", measure)}";
                Log($"case {caseNumber} {answer.Outcome} for recipient {recipientId}");
                return Results.Json(new { measure, comment = Text(reply, "comment"), time = DateTime.UtcNow.ToString("O") });
            }));
    }

    private static IResult WithArea(LkState state, Guid id, Func<LkArea, IResult> handle)
    {
        if (state.Areas.TryGetValue(id, out var area))
        {
            return handle(area);
        }

        Log($"unknown area {id} refused");
        return Results.NotFound();
    }

    private static IResult WithRecipient(LkState state, string caseNumber, string recipientId, Func<RecipientAnswer, IResult> handle)
    {
        if (state.Answers.TryGetValue((caseNumber, recipientId.ToLowerInvariant()), out var answer))
        {
            return handle(answer);
        }

        Log($"unknown case {caseNumber} or recipient {recipientId} refused");
        return Results.NotFound();
    }

    internal static string Text(JsonNode node, string name) => node[name]?.ToString() ?? string.Empty;

    internal static DateTime Created(JsonNode lkCase) => lkCase["created"]!.GetValue<DateTime>();

    private static void Log(string line) => Console.WriteLine($"[Lk API] {line}");
}
