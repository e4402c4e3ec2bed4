/*
 * Shared plumbing for the clients that call the remote API. It keeps a bearer token and an
 * organization id on an injected LkIdentity, builds relative URLs with a version prefix, and sends
 * requests with uniform error handling and JSON parsing. Every authorised client must come from
 * GetClient, because GetClient refreshes the token first and puts it on a new client from the
 * factory. GetToken itself sends through SendAsync directly, so it never goes back through
 * GetClient. SendAsync throws on non-success codes, empty bodies and null results, logging each
 * failure before rethrowing it. Any subclass given the same LkIdentity instance reuses its cached
 * token and organization id.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Requests;
using AlvoLor.Domain.Common;
using AlvoLor.Domain.Exceptions;
using AlvoLor.Infrastructure.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AlvoLor.Infrastructure.HttpClients;

public abstract class SolveRexBaseClient<TClient>
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<TClient> _logger;
    private readonly IOptions<LkSettings> _lkSettings;
    private readonly IOptions<LamSettings> _lamSettings;
    private readonly LkIdentity _lkIdentity;
    /// <summary>
    /// Used only for reading responses. Property matching ignores case, and enums may arrive as
    /// names. Request bodies are written with default options instead.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    protected SolveRexBaseClient(
        IHttpClientFactory httpClientFactory,
        ILogger<TClient> logger,
        IOptions<LkSettings> lkSettings,
        IOptions<LamSettings> lamSettings,
        LkIdentity lkIdentity)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _lkSettings = lkSettings;
        _lamSettings = lamSettings;
        _lkIdentity = lkIdentity;
        // Gives subclasses the same logger through the non-generic interface.
        Logger = _logger;
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    protected ILogger Logger { get; }

    protected async Task<HttpClient> GetClient(string name, CancellationToken cancellation = default)
    {
        // Awaited for its side effect: the token is renewed on LkIdentity if it is missing or
        // close to expiry. The header below then reads it from there.
        await GetToken(cancellation);
        var client = _httpClientFactory.CreateClient(name);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _lkIdentity.Token);
        return client;
    }

    protected async Task VerifyLkIdentity(CancellationToken cancellation = default)
    {
        // The order matters, because GetOrganizationId builds its client through GetClient, which
        // needs a valid token.
        await GetToken(cancellation);
        await GetOrganizationId(cancellation);
    }

    private async Task GetOrganizationId(CancellationToken cancellation)
    {
        // Fetched at most once per LkIdentity. When the id is already cached, no request is made.
        if (!string.IsNullOrEmpty(_lkIdentity.OrganizationId)) return;

        var requestPath = GetUrl("user", "organization");
        var client = await GetClient(Constants.LkAuthHttpClientName, cancellation);
        var message = new HttpRequestMessage(HttpMethod.Get, requestPath);
        var organizationIds = await SendAsync<Guid[]>(client, message, cancellation);

        // Only the first organization returned is kept. An empty array makes First throw
        // InvalidOperationException, so no id is stored.
        _lkIdentity.OrganizationId = organizationIds.First().ToString();
        _logger.LogDebug("Successfully fetched OrganizationId");
    }

    protected Uri GetUrl(params string[] urlParts)
    {
        // The configured version path always comes first; for example, "v1" with ("user",
        // "organization") gives "v1/user/organization".
        var allParts = new[] { _lkSettings.Value.ApiVersionPath }.Concat(urlParts);
        // The URI is relative, so the named client's BaseAddress must supply the scheme and host
        // when the request is sent.
        return new Uri(string.Join("/", allParts), UriKind.Relative);
    }

    private async Task<string> GetToken(CancellationToken cancellation)
    {
        if (!string.IsNullOrEmpty(_lkIdentity.Token))
        {
            // A cached token is reused only while more than one minute of its recorded lifetime
            // remains.
            if (_lkIdentity.TokenExpires > DateTime.Now.AddMinutes(1))
            {
                return _lkIdentity.Token;
            }
        }

        // The factory client is used without a bearer header, because this request is the one that
        // obtains the token.
        var client = _httpClientFactory.CreateClient(Constants.LkAuthHttpClientName);
        var requestPath = GetUrl("api-auth");
        // Guid.Parse throws FormatException if the configured API key is not a GUID, before any
        // request is sent.
        var loginRequest = new SolveRexLoginRequest(_lkSettings.Value.ApiUsername, _lkSettings.Value.ApiPassword, Guid.Parse(_lkSettings.Value.ApiKey));
        var message = new HttpRequestMessage(HttpMethod.Post, requestPath);
        message.Content = GetContent(loginRequest);
        var result = await SendAsync<SolveRexLoginResponse>(client, message, cancellation);

        _lkIdentity.Token = result.AccessToken;
        // The lifetime is shortened by 100 seconds. With ExpiresIn 3600, the expiry is stored 3500
        // s ahead, and the check above renews the token about 3440 s after it was fetched.
        _lkIdentity.TokenExpires = DateTime.Now.AddSeconds(result.ExpiresIn - 100);
        _logger.LogDebug("Successfully fetched a token");
        return _lkIdentity.Token;
    }

    protected StringContent GetContent(object obj)
    {
        // Serializes with System.Text.Json default options, so names keep their declared casing
        // and enums are written as numbers.
        return new StringContent(JsonSerializer.Serialize(obj), Encoding.UTF8, "application/json");
    }

    protected async Task<TResult> SendAsync<TResult>(
        HttpClient client,
        HttpRequestMessage request,
        CancellationToken cancellation = default)
    {
        try
        {
            Logger.LogDebug($"Sending request: {request.RequestUri}");
            var response = await client.SendAsync(request, cancellation);

            if (!response.IsSuccessStatusCode)
            {
                Logger.LogDebug("Non successful response from API");
                var error = await response.Content.ReadAsStringAsync(cancellation);

                // A 500 becomes a plain Exception. Every other non-success code becomes
                // LkStatusCodeException, which keeps the status and the body for callers.
                if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    throw new Exception($"Request failed with status code {(int)response.StatusCode}. Error: {error}");
                throw new LkStatusCodeException(response.StatusCode, error);
            }

            Logger.LogDebug("Successfully received response from API");

            // Handle void-like responses (e.g., NoResponse or null)
            if (typeof(TResult) == typeof(NoResponse)) return default!;

            // Read content manually so we can validate
            var contentString = await response.Content.ReadAsStringAsync(cancellation);

            // Any result type other than NoResponse needs a body. A JSON "[]" counts as non-empty
            // and parses to an empty list.
            if (string.IsNullOrEmpty(contentString))
            {
                throw new ResponseBodyException(
                    $"Response body is empty or could not be read for {request.RequestUri} when expecting {typeof(TResult).Name}");
            }

            // Try deserialize manually to catch issues
            var responseParsed = JsonSerializer.Deserialize<TResult>(contentString, _jsonOptions);

            // A body of the literal JSON null would otherwise return null to callers that expect a
            // value.
            if (responseParsed is null)
            {
                throw new ResponseBodyException(
                    $"Response deserialized to null for type {typeof(TResult).Name}");
            }

            return responseParsed;
        }
        catch (Exception e)
        {
            // Exceptions thrown inside the try, such as the ones above, are caught here too. Known
            // types are logged with their own message, and anything else gets a prefix.
            var logMessage = e switch
            {
                JsonException or HttpRequestException or ResponseBodyException or LkStatusCodeException => e.Message,
                _ => "Unhandled exception in SolveRexBaseClient: " + e.Message
            };

            Logger.LogError(e, logMessage);
            // A bare rethrow keeps the original exception type and stack, so callers see the same
            // exception that was logged.
            throw;
        }
    }

    protected async Task SendAsync(
        HttpClient client,
        HttpRequestMessage request,
        CancellationToken cancellation = default)
    {
        // Routes through the generic method with the private marker type, so the body is neither
        // read nor parsed.
        await SendAsync<NoResponse>(client, request, cancellation);
    }

    public async Task SendNotificationAsync(NotificationRequest notificationRequest,
        CancellationToken cancellation)
    {
        // When sending is disabled, the method only logs and returns, with no token request or
        // HTTP call.
        if (_lamSettings.Value.EnableSendingEmails is false)
        {
            _logger.LogInformation("Emails are disabled, skipping notification with subject: {Subject}, body: {Body}",
                notificationRequest.Header, notificationRequest.Body);
            return;
        }

        var uri = GetUrl("organization", "notification");
        var message = new HttpRequestMessage(HttpMethod.Post, uri);
        message.Content = GetContent(notificationRequest);
        var client = await GetClient(Constants.LkHttpClientName, cancellation);

        await SendAsync(client, message, cancellation);
    }

    /// <summary>
    /// Marker type that tells SendAsync not to read a body. It is never instantiated.
    /// </summary>
    private sealed class NoResponse
    {
    }
}
