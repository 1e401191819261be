/*
 * Defines the execApiCall command, which wraps one ApiCallDTO under params.apiCall; both the
 * command and its params type can be created empty or with the payload set.
 */
using Newtonsoft.Json;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall
{
    public sealed class ExecApiCallCommandDto : BaseCommandDto
    {
        public ExecApiCallCommandDto()
        {
        }

        /// <summary>
        /// The base constructor still runs first, so this command also takes the next shared id.
        /// </summary>
        public ExecApiCallCommandDto(ParamsDto paramsDto)
        {
            Params = paramsDto;
        }

        public override string Method => "execApiCall";

        [JsonProperty("params")]
        public ParamsDto Params { get; set; }
    }

    public sealed class ParamsDto
    {
        public ParamsDto() { }

        public ParamsDto(ApiCallDTO apiCall)
        {
            ApiCall = apiCall;
        }
        [JsonProperty("apiCall")]
        public ApiCallDTO ApiCall { get; set; }
    }
}
