/*
 * Converts an internal function webhook DTO into three related DTO shapes. Each conversion
 * serializes the source to JSON with Newtonsoft.Json and deserializes it into the target type.
 * Properties are matched by JSON name, and any the target lacks are ignored.
 */
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class InternalFunctionWebhookDTOExtensionMethods
    {
        public static FunctionWebhookSummaryDTO ToFunctionWebhookSummaryDTO(
            this InternalFunctionWebhookDTO internalFunctionWebhookDto)
        {
            // Null input returns null rather than throwing; each conversion has the same guard.
            if (internalFunctionWebhookDto == null) return null;

            // The round trip yields a new target object built only from the serialized values.
            var json = JsonConvert.SerializeObject(internalFunctionWebhookDto);

            return JsonConvert.DeserializeObject<FunctionWebhookSummaryDTO>(json);
        }

        public static FunctionWebhookDTO ToFunctionWebhookDTO(
            this InternalFunctionWebhookDTO internalFunctionWebhookDto)
        {
            if (internalFunctionWebhookDto == null) return null;

            var json = JsonConvert.SerializeObject(internalFunctionWebhookDto);

            return JsonConvert.DeserializeObject<FunctionWebhookDTO>(json);
        }

        public static InternalFunctionWebhookSummaryDTO ToInternalFunctionWebhookSummaryDTO(
            this InternalFunctionWebhookDTO internalFunctionWebhookDto)
        {
            if (internalFunctionWebhookDto == null) return null;

            var json = JsonConvert.SerializeObject(internalFunctionWebhookDto);

            return JsonConvert.DeserializeObject<InternalFunctionWebhookSummaryDTO>(json);
        }
    }
}
