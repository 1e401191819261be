/*
 * Maps webhook DTOs between the action-named and function-named shapes by copying each property
 * across one to one. Only the id and the symbol change form: ActionWebhookId and FunctionWebhookId
 * carry the same value under different names, and each Symbol is cast by its numeric value into
 * the other enum. ToInternalFunctionWebhookDTO also converts its nested definition through
 * ToFunctionWebhookDefinitionDTO, while the other conversions move fields only.
 */
namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public static class ActionWebhookDTOExtensions
    {
        /// <summary>
        /// Converts in the action-to-function direction only, while the summary and encrypted
        /// conversions below go the other way. Definition must not be null, because
        /// ToFunctionWebhookDefinitionDTO reads its properties straight away.
        /// </summary>
        public static InternalFunctionWebhookDTO ToInternalFunctionWebhookDTO(this InternalActionWebhookDTO internalActionWebhookDTO)
        {
            return new InternalFunctionWebhookDTO
            {
                Definition = ToFunctionWebhookDefinitionDTO(internalActionWebhookDTO.Definition),
                AccessPropertyIds = internalActionWebhookDTO.AccessPropertyIds,
                ActorDeviceId = internalActionWebhookDTO.ActorDeviceId,
                ExpiresAt = internalActionWebhookDTO.ExpiresAt,
                FunctionId = internalActionWebhookDTO.FunctionId,
                FunctionName = internalActionWebhookDTO.FunctionName,
                FunctionWebhookId = internalActionWebhookDTO.ActionWebhookId,
                IntegrationName = internalActionWebhookDTO.IntegrationName,
                LocationName = internalActionWebhookDTO.LocationName,
                ModificationState = internalActionWebhookDTO.ModificationState,
                Symbol = (FunctionWebhookSymbol)internalActionWebhookDTO.Symbol
            };
        }

        /// <summary>
        /// The summary form carries no definition, expiry or modification state, so only identity
        /// and naming fields are mapped.
        /// </summary>
        public static InternalActionWebhookSummaryDTO ToInternalActionWebhookSummaryDTO(this InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDTO)
        {
            return new InternalActionWebhookSummaryDTO
            {
                AccessPropertyIds = internalFunctionWebhookSummaryDTO.AccessPropertyIds,
                ActionWebhookId = internalFunctionWebhookSummaryDTO.FunctionWebhookId,
                ActorDeviceId = internalFunctionWebhookSummaryDTO.ActorDeviceId,
                FunctionId = internalFunctionWebhookSummaryDTO.FunctionId,
                FunctionName = internalFunctionWebhookSummaryDTO.FunctionName,
                IntegrationName = internalFunctionWebhookSummaryDTO.IntegrationName,
                LocationName = internalFunctionWebhookSummaryDTO.LocationName,
                Symbol = (ActionWebhookSymbol)internalFunctionWebhookSummaryDTO.Symbol
            };
        }

        public static EncryptedActionWebhookDTO ToEncryptedActionWebhookDTO(this EncryptedFunctionWebhookDTO encryptedFunctionWebhookDTO)
        {
            return new EncryptedActionWebhookDTO
            {
                AccessPropertyIds = encryptedFunctionWebhookDTO.AccessPropertyIds,
                ActionWebhookId = encryptedFunctionWebhookDTO.FunctionWebhookId,
                ActorDeviceId = encryptedFunctionWebhookDTO.ActorDeviceId,
                EncryptedDefinition = encryptedFunctionWebhookDTO.EncryptedDefinition,
                ExpiresAt = encryptedFunctionWebhookDTO.ExpiresAt,
                FunctionId = encryptedFunctionWebhookDTO.FunctionId,
                FunctionName = encryptedFunctionWebhookDTO.FunctionName,
                IntegrationName = encryptedFunctionWebhookDTO.IntegrationName,
                LocationName = encryptedFunctionWebhookDTO.LocationName,
                ModificationState = encryptedFunctionWebhookDTO.ModificationState,
                Symbol = (ActionWebhookSymbol)encryptedFunctionWebhookDTO.Symbol
            };
        }

        /// <summary>
        /// Copies the HTTP call settings field for field with nothing validated or defaulted, so
        /// run ActionWebhookDefinitionDTOValidator beforehand if checked values are needed.
        /// </summary>
        public static FunctionWebhookDefinitionDTO ToFunctionWebhookDefinitionDTO(this ActionWebhookDefinitionDTO actionWebhookDefinitionDTO)
        {
            return new FunctionWebhookDefinitionDTO
            {
                AdditionalHttpHeaders = actionWebhookDefinitionDTO.AdditionalHttpHeaders,
                Authentication = actionWebhookDefinitionDTO.Authentication,
                Body = actionWebhookDefinitionDTO.Body,
                Method = actionWebhookDefinitionDTO.Method,
                SecurityLevel = actionWebhookDefinitionDTO.SecurityLevel,
                Timeout = actionWebhookDefinitionDTO.Timeout,
                Url = actionWebhookDefinitionDTO.Url
            };
        }
    }
}
