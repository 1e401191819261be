/*
 * Pairs one encrypted function webhook with the access points it is assigned to, as a read-only
 * result object.
 */
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;

namespace callerio.biOnyx.Shared.Models.Models
{
    /// <summary>
    /// A function webhook with the access points it is assigned to.
    /// </summary>
    public class WebhookAccessPointsOverview
    {
        public WebhookAccessPointsOverview(EncryptedFunctionWebhookDTO functionWebhook, List<AccessPointOverviewDTO> accessPoints)
        {
            FunctionWebhook = functionWebhook;
            // A null list becomes an empty one, so AccessPoints is never null and callers can
            // enumerate it directly.
            AccessPoints = accessPoints ?? new List<AccessPointOverviewDTO>();
        }

        public EncryptedFunctionWebhookDTO FunctionWebhook { get; }

        public List<AccessPointOverviewDTO> AccessPoints { get; }
    }
}
