/*
 * Defines the execAction command, which fixes its method name and carries one action id,
 * serialized as params.acid, next to the inherited id and auth fields.
 */
using Newtonsoft.Json;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Shared.Models.CommandsData.ExecAction
{
    public class ExecActionCommandDto : BaseCommandDto
    {
        public ExecActionCommandDto()
        {
        }

        public override string Method => "execAction";

        [JsonProperty("params")]
        public Params Params { get; set; }
    }

    public class Params
    {
        [JsonProperty("acid")]
        public int ActionId { get; set; }
    }
}
