/*
 * Carries an optional webhook id that is serialized under the name "actionWebhookId".
 */
using System;
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public class FunctionWebhookSummaryBackwardsCompatabilityDTO
    {
        [DataMember(Name = "actionWebhookId")]
        public Guid? ActionWebhookId { get; set; }
    }
}
