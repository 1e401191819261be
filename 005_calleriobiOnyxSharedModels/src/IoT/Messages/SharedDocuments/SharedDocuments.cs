using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.SharedDocuments
{
    /// <summary>
    /// Content of a document kept the same on the app (or cloud) and the device.
    /// </summary>
    public interface ISharedDocumentContent
    {
        /// <summary>
        /// The content as the set of top-level keys and values that is sent.
        /// </summary>
        IDictionary<string, object> ToDictionary();
    }

    /// <summary>
    /// Sets the shared document on the device: the values to set and the checksum of the content.
    /// </summary>
    public class SharedDocumentSetMessage
    {
        [JsonProperty("set")]
        public Dictionary<string, object> Set { get; set; }

        [JsonProperty("checksum")]
        public string Checksum { get; set; }
    }

    /// <summary>
    /// The device rules as a shared document.
    /// </summary>
    public class DeviceRulesSharedDocumentContent : RuleSetDto, ISharedDocumentContent
    {
        public IDictionary<string, object> ToDictionary()
        {
            var json = JObject.FromObject(this);
            var result = new Dictionary<string, object>();
            foreach (var property in json.Properties())
            {
                result[property.Name] = property.Value;
            }

            return result;
        }
    }

    /// <summary>
    /// Keys and names of the shared documents.
    /// </summary>
    public static class SharedDocumentConstants
    {
        public const string DeviceRules = "deviceRules";

        /// <summary>
        /// The IoT message type that carries shared-document messages between cloud and device.
        /// </summary>
        public const IoTMessageType SharedDocumentMessageType = IoTMessageType.SharedDocument;
    }
}
