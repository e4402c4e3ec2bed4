// Stand-in for the Lk integration API, which can't be had here: what it remembers between calls.

using System.Text.Json.Nodes;

namespace LkApi;

public class LkState
{
    public static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly JsonObject _account;
    private readonly HashSet<string> _tokens = [];

    public LkState(JsonObject data)
    {
        _account = data["account"]!.AsObject();
        AdministratorAnswers = data["administratorAnswers"]?.AsObject() ?? new JsonObject(NodeOptions);
        OrganizationId = Guid.Parse(LkApiServer.Text(data, "organizationId"));
        AcceptNewAreasWithoutReview = data["acceptNewAreasWithoutReview"]?.GetValue<bool>() ?? false;
        Cases = data["cases"]!.AsArray().Select(c => c!.AsObject()).OrderBy(LkApiServer.Created).ToList();
        Answers = Cases
            .SelectMany(c => c["recipients"]!.AsArray().Select(r => (LkApiServer.Text(c, "caseNumber"), LkApiServer.Text(r!["recipient"]!, "id").ToLowerInvariant())))
            .ToDictionary(key => key, _ => new RecipientAnswer());
    }

    public Guid OrganizationId { get; }

    public bool AcceptNewAreasWithoutReview { get; }

    /// <summary>
    /// The administrators' answers (Approved, Rejected or NotApplicable) by area name.
    /// </summary>
    public JsonObject AdministratorAnswers { get; }

    public List<JsonObject> Cases { get; }

    public Dictionary<(string CaseNumber, string RecipientId), RecipientAnswer> Answers { get; }

    public Dictionary<Guid, LkArea> Areas { get; } = [];

    public List<JsonObject> Notifications { get; } = [];

    /// <summary>
    /// A token only for the account the server was started with.
    /// </summary>
    public string? Login(JsonObject login)
    {
        var accepted = new[] { "username", "password", "apiKey" }
            .All(field => string.Equals(LkApiServer.Text(login, field), LkApiServer.Text(_account, field),
                field == "apiKey" ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        if (!accepted)
        {
            return null;
        }

        var token = Guid.NewGuid().ToString("N");
        _tokens.Add(token);
        return token;
    }

    public bool HasToken(string token) => _tokens.Contains(token);

    public LkArea AddArea(string name)
    {
        var area = new LkArea(Guid.NewGuid(), name);
        Areas[area.Id] = area;
        return area;
    }

    /// <summary>
    /// Stages a geometry for the area; it goes live at once when new areas are accepted without
    /// review. Returns the status of the request.
    /// </summary>
    public string Stage(LkArea area, string geometry)
    {
        area.StagedGeometry = geometry;
        if (!AcceptNewAreasWithoutReview)
        {
            return "ManualConfirmationRequired";
        }

        area.Swap();
        return "AutomaticallySwapped";
    }

    public string AdministratorAnswer(string areaName) =>
        AdministratorAnswers[areaName]?.ToString() ?? "NotAnswered";

    /// <summary>
    /// Cases with a recipient that has been neither replied to nor handed to manual review, oldest
    /// first.
    /// </summary>
    public IEnumerable<JsonObject> CasesToConfirm() =>
        Cases.Where(c => Answers.Any(a => a.Key.CaseNumber == LkApiServer.Text(c, "caseNumber") && a.Value.Outcome is null));
}

public class LkArea(Guid id, string name)
{
    public Guid Id { get; } = id;

    public string Name { get; } = name;

    public string? StagedGeometry { get; set; }

    public string? LiveGeometry { get; private set; }

    public bool DeletionRequested { get; set; }

    public void Swap()
    {
        LiveGeometry = StagedGeometry ?? LiveGeometry;
        StagedGeometry = null;
    }
}

public class RecipientAnswer
{
    public bool Taken { get; set; }

    /// <summary>
    /// Null while the recipient is still to confirm.
    /// </summary>
    public string? Outcome { get; set; }
}
