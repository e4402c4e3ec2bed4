/*
 * Fetches, takes, releases and answers cable-owner cases for the organization whose id is cached
 * in the shared LkIdentity. Each method builds its path with GetUrl, gets a bearer-authorised
 * client through GetClient and sends through the base SendAsync, so failures come back as thrown
 * exceptions rather than return values. Two listing methods either page forward from a known case
 * id or filter by a start date. The other three act on one recipient's part of a case, identified
 * by case id and area type. None of these methods fetches the organization id, so it must already
 * be loaded, for example by VerifyLkIdentity.
 */
using AlvoLor.Domain.Models.Case;
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Requests;
using AlvoLor.Application.Responses;
using AlvoLor.Domain.Common;
using AlvoLor.Infrastructure.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Globalization;

namespace AlvoLor.Infrastructure.HttpClients;

public class SolveRexCaseClient : SolveRexBaseClient<SolveRexCaseClient>, ISolveRexCaseClient
{
    
    private readonly ILogger<SolveRexCaseClient> _logger;
    /// <summary>
    /// Read only for OrganizationId, which is embedded in every path built here.
    /// </summary>
    private readonly LkIdentity _lkIdentity;

    public SolveRexCaseClient(IHttpClientFactory factory, 
        IOptions<LkSettings> lkSettings,
        IOptions<LamSettings> lamSettings,
        LkIdentity lkIdentity, 
        ILogger<SolveRexCaseClient> logger)
    : base(factory, logger, lkSettings, lamSettings, lkIdentity)
    {
        _logger = logger;
        _lkIdentity = lkIdentity;
    }

    public async Task<List<CableOwnerCase>> GetCasesFromPreviousCaseId(string previousCaseId, int limit = 100,
        CancellationToken cancellation = default)
    {
        Logger.LogDebug("Fetching cases from previous caseId: " + previousCaseId);

        // The cursor and page size are path segments. For example, previousCaseId "123" with the
        // default limit gives ".../ToConfirm/after/123/100".
        var requestPath = GetUrl("organization", _lkIdentity.OrganizationId!, "cableOwnerCases", "ToConfirm", "after",
            previousCaseId, limit.ToString());

        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var message = new HttpRequestMessage(HttpMethod.Get, requestPath);
        var cableOwnerCases = await SendAsync<List<CableOwnerCase>>(client, message, cancellation);

        // An empty page is logged differently but still returned as an empty list, because a "[]"
        // body does not make SendAsync throw.
        Logger.LogDebug(!cableOwnerCases.Any()
            ? "No cases from previous case: " + previousCaseId
            : $"Fetched {cableOwnerCases.Count} cases");
        return cableOwnerCases;
    }

    public async Task TakeCase(string caseId, string areaType, Guid recipientId, CancellationToken cancellation = default)
    {
        Logger.LogDebug($"Take case: {caseId} for  {areaType} with recipient {recipientId}");
        
        var requestPath = GetUrl("organization", _lkIdentity.OrganizationId!, "cableOwnerCase", caseId, areaType,
            "caseRecipient", recipientId.ToString(), "take");

        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var message = new HttpRequestMessage(HttpMethod.Post, requestPath);
        // No request body, and nothing is read back. Success is shown only by the absence of an
        // exception.
        await SendAsync(client, message, cancellation);
    }

    public async Task UntakeCase(string caseId, string areaType, Guid recipientId,
        CancellationToken cancellation = default)
    {
        Logger.LogDebug($"Untake case: {caseId} for  {areaType} with recipient {recipientId}");

        // Same path shape as TakeCase, but the last segment is "manual-review" instead of "take".
        var requestPath = GetUrl("organization", _lkIdentity.OrganizationId!, "cableOwnerCase", caseId, areaType,
            "caseRecipient", recipientId.ToString(), "manual-review");

        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var message = new HttpRequestMessage(HttpMethod.Post, requestPath);
        await SendAsync(client, message, cancellation);
    }

    public async Task ReplyToCase(string caseId, string areaType, Guid recipientId, CaseReplyRequest caseReply,
        CancellationToken cancellation = default)
    {
        Logger.LogDebug($"Replying to case {caseId} for {areaType} with recipient {recipientId}");
        
        var requestPath = GetUrl("organization", _lkIdentity.OrganizationId!, "cableownercase", caseId, areaType,
            "caserecipient", recipientId.ToString(), "reply");

        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var message = new HttpRequestMessage(HttpMethod.Post, requestPath);
        // The reply is written with the base GetContent, so it uses default System.Text.Json
        // naming.
        message.Content = GetContent(caseReply);

        // The parsed response is used only to log its Time. A missing or null body still throws
        // from SendAsync.
        var response = await SendAsync<CaseReplyResponse>(client, message, cancellation);

        Logger.LogDebug("Successfully replied to case: " + caseId + ". Time: " + response.Time);
    }

    public async Task<List<CableOwnerCase>> GetCasesFromDate(DateTime from, CancellationToken cancellation = default)
    {
        // Read without a null check; the null-forgiving operator below only silences the compiler.
        var orgId = _lkIdentity.OrganizationId;

        _logger.LogDebug($"Fetching filtered cases for organization: {orgId}, from: {from}");
        
        // The query is appended to the string form of the relative URI. The date is sent as
        // yyyy-MM-dd, whatever the culture the service runs under.
        var requestPath = GetUrl("organization", orgId!, "cableownercasefilter") + $"?from={from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&status=toconfirm";
        
        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var message = new HttpRequestMessage(HttpMethod.Get, requestPath);

        var cableOwnerCases = await SendAsync<List<CableOwnerCase>>(client, message, cancellation);

        _logger.LogDebug(!cableOwnerCases.Any()
            ? $"No filtered cases found for organization: {orgId} and from date {from}"
            : $"Fetched {cableOwnerCases.Count} filtered cases");

        return cableOwnerCases;
    }
}
