/*
 * Splits internal webhook summaries into own and third-party ones using
 * FunctionWebhookSummaryDTOExtensions.IsThirdParty. It also rebuilds a full internal webhook DTO
 * from a summary plus a definition.
 */
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class InternalFunctionWebhookSummaryDTOExtensions
    {
        public static IEnumerable<InternalFunctionWebhookSummaryDTO> WhereOwnFunctionWebhooks(
            this IEnumerable<InternalFunctionWebhookSummaryDTO> internalFunctionWebhooks)
        {
            // The filter is lazy, and IsThirdParty throws on a null item or a null integration
            // name. Such an element therefore fails during enumeration, not when this method is
            // called.
            return internalFunctionWebhooks.Where(x =>
                !FunctionWebhookSummaryDTOExtensions.IsThirdParty(x));
        }

        public static IEnumerable<InternalFunctionWebhookSummaryDTO> WhereExternalFunctionWebhooks(
            this IEnumerable<InternalFunctionWebhookSummaryDTO> internalFunctionWebhooks)
        {
            return internalFunctionWebhooks.Where(x =>
                FunctionWebhookSummaryDTOExtensions.IsThirdParty(x));
        }

        public static InternalFunctionWebhookDTO ToInternalFunctionWebhookDTO(
            this InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDTO,
            FunctionWebhookDefinitionDTO functionWebhookDefinitionDTO)
        {
            if (internalFunctionWebhookSummaryDTO == null) return null;

            // A JSON round trip copies the summary's matching properties into a new DTO. The
            // definition is then attached separately, since it is passed in rather than taken from
            // the summary.
            var internalFunctionWebhookDTO = JsonConvert.DeserializeObject<InternalFunctionWebhookDTO>(
                JsonConvert.SerializeObject(
                    internalFunctionWebhookSummaryDTO));

            internalFunctionWebhookDTO.Definition = functionWebhookDefinitionDTO;

            return internalFunctionWebhookDTO;
        }
    }
}
