/*
 * Probes the remote API's health endpoint with a dedicated named client that carries no bearer
 * token, and reports the outcome as true or false.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Infrastructure.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AlvoLor.Infrastructure.HttpClients;

public class SolveRexHealthClient : ISolveRexHealthClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<LkSettings> _lkSettings;
    private readonly ILogger<SolveRexHealthClient> _logger;

    public SolveRexHealthClient(IHttpClientFactory httpClientFactory, IOptions<LkSettings> lkSettings,
        ILogger<SolveRexHealthClient> logger)
    {
        _httpClientFactory = httpClientFactory;
        _lkSettings = lkSettings;
        _logger = logger;
    }

    public async Task<bool> CheckHealth(CancellationToken ct = default)
    {
        var client = _httpClientFactory.CreateClient(Constants.LkHealthCheckClientName);
        try
        {
            // HealthCheckEndpoint comes from configuration. If it is relative, it is resolved
            // against the named client's base address.
            var response = await client.GetAsync(_lkSettings.Value.HealthCheckEndpoint, ct);
            // Any non-2xx status throws HttpRequestException here, and the catch turns it into
            // false. Cancellations and timeouts raise other exception types and are not caught.
            response.EnsureSuccessStatusCode();
            return true; // HealthCheck returns 200 OK on success
        }
        catch (HttpRequestException e)
        {
            _logger.LogError("Error calling healthcheck: {0}", e);
            return false;
        }
    }
}
