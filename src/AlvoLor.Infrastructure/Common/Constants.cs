/*
 * Defines three compile-time string constants naming clients, shared through one static class.
 */
namespace AlvoLor.Infrastructure.Common;

public static class Constants
{
    public const string LkHttpClientName = "LkCaller";
    public const string LkAuthHttpClientName = "LkAuth";
    public const string LkHealthCheckClientName = "LkHealthCheck";
}
