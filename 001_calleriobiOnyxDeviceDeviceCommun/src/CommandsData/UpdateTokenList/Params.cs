/*
 * Parameters for updating token lists, serialized under allowList and reevalutionList; both arrays
 * stay null unless a caller sets them.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.UpdateTokenList
{
    public class Params
    {
        [JsonProperty("allowList")]
        public string[] AllowList { get; set; }

        [JsonProperty("reevalutionList")]
        public ReEvalutionListEntry[] ReevalutionList { get; set; }

        public Params()
        {
        }
    }
}
