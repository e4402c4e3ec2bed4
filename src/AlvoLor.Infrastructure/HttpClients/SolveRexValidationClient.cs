/*
 * Checks that the configured credentials work by running the base login sequence and reporting the
 * result as a boolean.
 */
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Configurations;
using AlvoLor.Domain.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AlvoLor.Infrastructure.HttpClients
{
    public class SolveRexValidationClient : SolveRexBaseClient<SolveRexCaseClient>, IEllaValidationClient
    {
        private readonly ILogger<SolveRexCaseClient> _logger;
        

        public SolveRexValidationClient(IHttpClientFactory factory, 
            IOptions<LkSettings> lkSettings,
            IOptions<LamSettings> lamSettings,
            LkIdentity lkIdentity, 
            ILogger<SolveRexCaseClient> logger)
            : base(factory, logger, lkSettings, lamSettings, lkIdentity)
        {
            _logger = logger;
        }

        public async Task<bool> ValidateLoginAsync()
        {
            try
            {
                // Fetches a token and, if not yet cached, the organization id. Both stay on the
                // shared LkIdentity for later calls.
                await VerifyLkIdentity(CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, from a malformed API key to a rejected login or an empty
                // organization list, is logged and reported as false instead of thrown.
                _logger.LogError(e, "Error validating login");
                return false;
            }
            
        }
    }
}
