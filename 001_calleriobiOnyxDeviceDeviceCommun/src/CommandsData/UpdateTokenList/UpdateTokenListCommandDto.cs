/*
 * Command for updating token lists that supplies the constant method name updateTokenLists and
 * serializes its parameters under the JSON key params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.UpdateTokenList
{
    public class UpdateTokenListCommandDto: BaseCommandDto
    {
        public override string Method
        {
            get { return "updateTokenLists"; }
        }

        [JsonProperty("params")]
        public Params Params { get; set; }
    }
}
