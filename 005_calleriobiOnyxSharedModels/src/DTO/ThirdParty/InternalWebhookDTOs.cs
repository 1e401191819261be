using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    /// <summary>
    /// A function webhook summary with the fields only the own system sees: the function, its actor
    /// device and the access properties that may trigger it.
    /// </summary>
    [DataContract]
    public class InternalFunctionWebhookSummaryDTO : FunctionWebhookSummaryDTO
    {
        [DataMember(Name = "functionId", EmitDefaultValue = true)]
        public int? FunctionId { get; set; }

        [DataMember(Name = "actorDeviceId", EmitDefaultValue = true)]
        public string ActorDeviceId { get; set; }

        [DataMember(Name = "accessPropertyIds", EmitDefaultValue = true)]
        public List<Guid?> AccessPropertyIds { get; set; }

        [DataMember(Name = "symbol", EmitDefaultValue = true)]
        public FunctionWebhookSymbol Symbol { get; set; }

        /// <summary>
        /// Whether the webhook may be called now under its time schedule; null when it has none.
        /// </summary>
        [DataMember(Name = "isInTimeWindow", EmitDefaultValue = true)]
        public bool? IsInTimeWindow { get; set; }

        /// <summary>
        /// The third-party client (integration) the webhook belongs to; null for the own ones.
        /// </summary>
        [DataMember(Name = "thirdPartyClientId", EmitDefaultValue = true)]
        public Guid? ThirdPartyClientId { get; set; }
    }

    /// <summary>
    /// An internal function webhook with its definition.
    /// </summary>
    [DataContract]
    public class InternalFunctionWebhookDTO : InternalFunctionWebhookSummaryDTO
    {
        [DataMember(Name = "definition", EmitDefaultValue = true)]
        public FunctionWebhookDefinitionDTO Definition { get; set; }
    }

    /// <summary>
    /// An action webhook summary with the fields only the own system sees.
    /// </summary>
    [DataContract]
    public class InternalActionWebhookSummaryDTO : ActionWebhookSummaryDTO
    {
        [DataMember(Name = "functionId", EmitDefaultValue = true)]
        public int? FunctionId { get; set; }

        [DataMember(Name = "actorDeviceId", EmitDefaultValue = true)]
        public string ActorDeviceId { get; set; }

        [DataMember(Name = "accessPropertyIds", EmitDefaultValue = true)]
        public List<Guid?> AccessPropertyIds { get; set; }

        [DataMember(Name = "symbol", EmitDefaultValue = true)]
        public ActionWebhookSymbol Symbol { get; set; }

        [DataMember(Name = "isInTimeWindow", EmitDefaultValue = true)]
        public bool? IsInTimeWindow { get; set; }
    }

    /// <summary>
    /// An internal action webhook with its definition.
    /// </summary>
    [DataContract]
    public class InternalActionWebhookDTO : InternalActionWebhookSummaryDTO
    {
        [DataMember(Name = "definition", EmitDefaultValue = true)]
        public ActionWebhookDefinitionDTO Definition { get; set; }
    }

    /// <summary>
    /// Renames a function webhook's location and function.
    /// </summary>
    [DataContract]
    public class FunctionWebhookUpdateDTO
    {
        [DataMember(Name = "locationName", EmitDefaultValue = true)]
        public string LocationName { get; set; }

        [DataMember(Name = "functionName", EmitDefaultValue = true)]
        public string FunctionName { get; set; }
    }
}
