/*
 * A DataAccess that keeps every request method unchanged but reacts to a 403 more quietly. It
 * still throws ForbiddenException, yet it neither logs an error nor calls HandleForbidden.
 */
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using Microsoft.Extensions.Logging;
using System.Net;

namespace callerio.biOnyx.Mobile.Core.DataAccess
{
    public class GoodNaturedDataAccess : DataAccess
    {
        public GoodNaturedDataAccess(IHttpClientProvider httpClientProvider, DataAccessConfiguration dataAccessConfiguration, ILogger<DataAccess> logger, IDataAccessPostErrorActionService dataAccessPostErrorActionService, IPolicyService policyService) : base(httpClientProvider, dataAccessConfiguration, logger, dataAccessPostErrorActionService, policyService)
        {
        }

        /// <summary>
        /// Non-403 codes return here, leaving the calling method to throw its own
        /// HttpRequestException or NotFoundException.
        /// </summary>
        public override void CheckForAuthorizationError(HttpStatusCode statusCode)
        {
            if (statusCode == HttpStatusCode.Forbidden)
            {
                throw new ForbiddenException("You are not Authenticated for that kind of operation");
            }
        }
    }
}
