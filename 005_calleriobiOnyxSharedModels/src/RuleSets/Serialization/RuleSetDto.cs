using System.Collections.Generic;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.RuleSets.Serialization
{
    /// <summary>
    /// The rule logic of a device as it is sent to the device: named inputs (what happened), filters
    /// (conditions) and outputs (what to do), and rules joining one input over filters to outputs.
    /// </summary>
    public class RuleSetDto
    {
        [JsonProperty("inputs")]
        public Dictionary<string, RuleSetElementDto> Inputs { get; set; } = new Dictionary<string, RuleSetElementDto>();

        [JsonProperty("filters")]
        public Dictionary<string, RuleSetElementDto> Filters { get; set; } = new Dictionary<string, RuleSetElementDto>();

        [JsonProperty("outputs")]
        public Dictionary<string, RuleSetElementDto> Outputs { get; set; } = new Dictionary<string, RuleSetElementDto>();

        [JsonProperty("rules")]
        public List<RuleDto> Rules { get; set; } = new List<RuleDto>();

        /// <summary>
        /// What the device does when no rule matches an input.
        /// </summary>
        [JsonProperty("default", NullValueHandling = NullValueHandling.Ignore)]
        public DefaultRuleDto DefaultRule { get; set; }
    }

    /// <summary>
    /// An input, filter or output: its type and its parameters.
    /// </summary>
    public class RuleSetElementDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// One rule: when the input fires and every filter passes, all outputs run.
    /// </summary>
    public class RuleDto
    {
        [JsonProperty("input")]
        public string Input { get; set; }

        [JsonProperty("filters")]
        public List<string> Filters { get; set; } = new List<string>();

        [JsonProperty("outputs")]
        public List<string> Outputs { get; set; } = new List<string>();

        /// <summary>
        /// Outputs that run when the input fires but a filter rejects it.
        /// </summary>
        [JsonProperty("rejectOutputs")]
        public List<string> RejectOutputs { get; set; } = new List<string>();
    }

    /// <summary>
    /// The outputs for inputs no rule matches: an unknown access property, a rejected one, or an error
    /// while identifying.
    /// </summary>
    public class DefaultRuleDto
    {
        [JsonProperty("noMatchOutputs")]
        public List<string> NoMatchOutputs { get; set; } = new List<string>();

        [JsonProperty("rejectOutputs")]
        public List<string> RejectOutputs { get; set; } = new List<string>();

        [JsonProperty("errorOutputs")]
        public List<string> ErrorOutputs { get; set; } = new List<string>();
    }
}
