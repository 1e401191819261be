/*
 * Command for unlocking temporary access that supplies the constant method name
 * unlockTemporaryAccess and carries its parameters under the JSON key params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.TemporaryAccess.Unlock
{
    public class UnlockTemporaryAccessCommandDto : BaseCommandDto
    {
        public override string Method
        {
            get { return "unlockTemporaryAccess"; }
        }

        [JsonProperty("params")]
        public Params Params { get; set; }
    }
}
