/*
 * Holds the Lk API connection settings. Every value except the health check endpoint defaults to
 * empty, and validation requires each of those to be set.
 */
namespace AlvoLor.Application.Configurations
{
    public class LkSettings
    {
        public string BaseUrl { get; set; } = string.Empty;

        public string ApiVersionPath {  get; set; } = string.Empty;

        /// <summary>
        /// Described in the documentation
        /// </summary>
        public string ApiKey {  get; set; } = string.Empty;

        public string ApiUsername { get; set; } = string.Empty;

        public string ApiPassword { get; set; } = string.Empty;

        public string HealthCheckEndpoint { get; set; } = "healthz";
    }
}
