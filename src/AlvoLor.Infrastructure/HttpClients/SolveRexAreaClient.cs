/*
 * Calls the remote area endpoints for the configured organization. It looks up an affected area by
 * name, submits new or changed geometry to a staging area, deletes staged or live areas, requests
 * a swap, and asks whether a swap or delete was approved. Every call builds a relative URL with
 * the base GetUrl, gets a bearer-authorised client from GetClient and sends through the base
 * SendAsync, which throws on non-success status codes. Bodies that carry geometry go through a
 * GeoJSON serializer instead of the base class's plain JSON content. Paths that contain the
 * organization id assume it is already loaded into the shared LkIdentity.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Requests;
using AlvoLor.Application.Responses;
using AlvoLor.Domain.Common;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Enums;
using AlvoLor.Infrastructure.Common;
using AlvoLor.Infrastructure.Common.Lk;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using NetTopologySuite.IO;

namespace AlvoLor.Infrastructure.HttpClients;

public class SolveRexAreaClient : SolveRexBaseClient<SolveRexAreaClient>, ISolveRexAreaClient
{
    private readonly ILogger<SolveRexAreaClient> _logger;
    /// <summary>
    /// Read only for OrganizationId. GetClient refreshes the token but does not fetch this id, so
    /// it must already be set, for example by VerifyLkIdentity.
    /// </summary>
    private readonly LkIdentity _lkIdentity;

    public SolveRexAreaClient(
        IHttpClientFactory factory,
        IOptions<LkSettings> lkSettings,
        IOptions<LamSettings> lamSettings,
        LkIdentity lkIdentity,
        ILogger<SolveRexAreaClient> logger)
        : base(factory, logger, lkSettings, lamSettings, lkIdentity)
    {
        _logger = logger;
        _lkIdentity = lkIdentity;
    }

    /// <summary>
    /// Check if area exists in Lk, returns the area id if it does.
    /// Matching area found on name affected area.
    /// </summary>
    public async Task<Guid?> GetAreaIdIfExists(GetAreaRequest getAreaRequest, CancellationToken cancellation)
    {
        _logger.LogDebug("Request to get area information: " + getAreaRequest.AreaName);
        // The query is passed as its own part, so string.Join puts a slash before it and the path
        // ends with "by-name/?areaName=…". The name is escaped so spaces and ampersands survive.
        var uri = GetUrl("organization", _lkIdentity.OrganizationId!, "area", "affected", "by-name", $"?areaName={Uri.EscapeDataString(getAreaRequest.AreaName)}");
        var message = new HttpRequestMessage(HttpMethod.Get, uri);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var areas = await SendAsync<IList<GetAreaResponse>>(client, message, cancellation);

        // A successful response with an empty JSON array gives an empty list rather than an
        // exception. When several areas match, only the first one is used.
        if (areas.Any())
            return areas.First().GetLkAreaId();

        // For Guid? the default is null, which callers read as no matching area.
        return default;
    }

    /// <summary>
    /// Request a new area to be created in Lk. The area is created as a staging area and must be approved by an administrator.
    /// </summary>
    public async Task<CreateAreaResponse> NewAreaRequest(CreateAreaRequest areaRequest,
        CancellationToken cancellation)
    {
        _logger.LogInformation("Request to create new area: " + areaRequest.Name);
        var uri = GetUrl("area-staging");
        var message = new HttpRequestMessage(HttpMethod.Post, uri);
        // Uses the GeoJSON serializer so geometry properties are written as GeoJSON; the plain
        // GetContent would not format them that way.
        message.Content = GetGeoContent(areaRequest);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);

        return await SendAsync<CreateAreaResponse>(client, message, cancellation);
    }

    public async Task<UpdateAreaResponse> UpdateAreaRequest(UpdateAreaRequest areaRequest, CancellationToken cancellation)
    {
        _logger.LogInformation($"Request to update new area: {areaRequest.AreaId}");
        var uri = GetUrl("area-staging");
        // Same staging path as creation but with PUT, so the request body alone identifies which
        // staged area is changed.
        var message = new HttpRequestMessage(HttpMethod.Put, uri);
        message.Content = GetGeoContent(areaRequest);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);

        return await SendAsync<UpdateAreaResponse>(client, message, cancellation);
    }

    public async Task<bool> DeleteAreaRequest(Guid areaId, CancellationToken cancellation)
    {
        _logger.LogInformation($"Request to delete area: {areaId}");
        var uri = GetUrl("area-staging", $"{areaId}");
        // Unlike DeleteAreaFromLk, any failure here, including a non-success status thrown by
        // SendAsync, is swallowed and reported as false.
        try
        {
            var message = new HttpRequestMessage(HttpMethod.Delete, uri);
            var client = await GetClient(Constants.LkHttpClientName, cancellation);
            await SendAsync(client, message, cancellation);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error deleting area from Lk");
            return false;
        }
    }

    public async Task DeleteAreaFromLk(Guid areaId, CancellationToken cancellation)
    {
        _logger.LogInformation($"Delete area from Lk, areaId: {areaId}");
        // Targets the live area under the organization rather than the staging path, and lets any
        // exception from SendAsync reach the caller.
        var uri = GetUrl("organization", _lkIdentity.OrganizationId!, "area", $"{areaId}");
        var message = new HttpRequestMessage(HttpMethod.Delete, uri);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        await SendAsync(client, message, cancellation);
    }

    public async Task SwapAreaRequest(Guid areaId, CancellationToken cancellation)
    {
        _logger.LogInformation($"Request to swap area: {areaId}");
        // A body-less PUT. It only asks for the swap; approval is checked later through
        // IsSwapApprovedRequest.
        var uri = GetUrl("area-staging", $"{areaId}", "swap");
        var message = new HttpRequestMessage(HttpMethod.Put, uri);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);

        await SendAsync(client, message, cancellation);
    }

    public async Task<AreaApprovalStatus> IsSwapApprovedRequest(Guid areaId, CancellationToken cancellation)
    {
        _logger.LogInformation($"Request to check if swap is approved for area: {areaId}");
        var uri = GetUrl("area-staging", $"{areaId}", "is-swap-approved");
        var message = new HttpRequestMessage(HttpMethod.Get, uri);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        // The response is parsed by the base options, whose JsonStringEnumConverter lets the
        // service send the enum either by name or by number.
        var result = await SendAsync<AreaOfInterestChangeRequestEnum>(client, message, cancellation);
        return result.ToLocalStatus();
    }
    
    public async Task<AreaApprovalStatus> IsDeleteApprovedRequest(Guid areaId, CancellationToken cancellation)
    {
        _logger.LogInformation($"Request to check if delete is approved for area: {areaId}");
        var uri = GetUrl("area-staging", $"{areaId}", "is-delete-approved");
        var message = new HttpRequestMessage(HttpMethod.Get, uri);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);
        var result = await SendAsync<AreaOfInterestChangeRequestEnum>(client, message, cancellation);
        // The delete flag makes the conversion read the remote status as the outcome of a delete
        // request rather than of a swap.
        return result.ToLocalStatus(actionToDelete: true);
    }

    public async Task<AreaApprovalStatus> CheckForApproval(StagingAreaOfInterest stagingAreaOfInterest,
        CancellationToken cancellation)
    {
        // A staged area marked for deletion is checked against the delete-approval endpoint. Every
        // other staged area is checked against the swap-approval endpoint.
        if (stagingAreaOfInterest.ShouldDelete)
            return await IsDeleteApprovedRequest(stagingAreaOfInterest.LkAreaId, cancellation);

        return await IsSwapApprovedRequest(stagingAreaOfInterest.LkAreaId, cancellation);
    }

    private StringContent GetGeoContent(object obj)
    {
        return new StringContent(GeometryToGeoJson(obj), System.Text.Encoding.UTF8, "application/json");
    }
    
    private string GeometryToGeoJson(object someGeoObject)
    {
        // GeoJsonSerializer is the Newtonsoft-based NetTopologySuite serializer. It is created on
        // each call, and the resulting JSON is logged at debug level before it is sent.
        var serializer = GeoJsonSerializer.Create();
        using var stringWriter = new StringWriter();
        using JsonWriter jsonWriter = new JsonTextWriter(stringWriter);
        serializer.Serialize(jsonWriter, someGeoObject);
        var json = stringWriter.ToString();
        _logger.LogDebug("Debug for geoContent: {json}", json);
        return json;
    }

}
