/*
 * Collects rules in memory and, in Build, turns them into a RuleSetDto in which every input,
 * filter and output is stored once under a short id that the rules refer to. AddRule,
 * AddMandatoryRuleItems and AddDefaultRule only record items and drop nulls. Build does not change
 * the recorded lists and starts each run with an empty id table, so it can be run again, for
 * instance with other options. Inside Build, Register hands out ids by first appearance, and
 * AddRules expands one recorded rule into one RuleDto per input, merging in the mandatory filters
 * and outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.RuleSets
{
    /// <summary>
    /// Collects the rules of a device (inputs, filters, outputs) and builds the rule set the device
    /// gets. Equal elements are stored once and referred to by id from every rule using them.
    /// </summary>
    public class RuleSetBuilder
    {
        /// <summary>
        /// Each entry is one AddRule call; its inputs share the filters and outputs, and Build
        /// expands it into one rule per input.
        /// </summary>
        private readonly List<(List<IRuleSetInput> Inputs, List<IRuleSetFilter> Filters, List<IRuleSetOutput> Outputs)> rules = new();
        private readonly List<IRuleSetInput> mandatoryInputs = new();
        private readonly List<IRuleSetFilter> mandatoryFilters = new();
        private readonly List<IRuleSetOutput> mandatoryOutputs = new();
        private readonly List<IRuleSetOutput> mandatoryRejectOutputs = new();
        /// <summary>
        /// Stays null until AddDefaultRule runs, and Build writes a default rule only then;
        /// AddDefaultRule always sets all three default lists together.
        /// </summary>
        private List<IRuleSetOutput> defaultNoMatchOutputs;
        private List<IRuleSetOutput> defaultRejectOutputs;
        private List<IRuleSetOutput> defaultErrorOutputs;

        /// <summary>
        /// A rule without outputs: the input is recognised, the filters decide, nothing is switched.
        /// </summary>
        public RuleSetBuilder AddRule(IRuleSetInput input, params IRuleSetFilter[] filters)
        {
            return AddRule(new[] { input }, filters, Array.Empty<IRuleSetOutput>());
        }

        public RuleSetBuilder AddRule(IRuleSetInput input, IEnumerable<IRuleSetFilter> filters, params IRuleSetOutput[] outputs)
        {
            return AddRule(new[] { input }, filters, outputs);
        }

        /// <summary>
        /// One rule per input, each with all the filters and outputs.
        /// </summary>
        public RuleSetBuilder AddRule(IEnumerable<IRuleSetInput> inputs, IEnumerable<IRuleSetFilter> filters, IEnumerable<IRuleSetOutput> outputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            var inputList = inputs.Where(i => i != null).ToList();
            if (inputList.Count == 0)
            {
                throw new ArgumentException("A rule needs an input.", nameof(inputs));
            }

            // Null filters or outputs mean none; ToList stores new lists, so later changes to the
            // caller's collections do not reach the builder.
            rules.Add((inputList, (filters ?? Enumerable.Empty<IRuleSetFilter>()).Where(f => f != null).ToList(), (outputs ?? Enumerable.Empty<IRuleSetOutput>()).Where(o => o != null).ToList()));
            return this;
        }

        /// <summary>
        /// Items every rule gets: the inputs become rules of their own, the filters and outputs are added
        /// to every rule, the reject outputs run whenever a rule's filters reject its input.
        /// </summary>
        public RuleSetBuilder AddMandatoryRuleItems(IEnumerable<IRuleSetInput> inputs, IEnumerable<IRuleSetFilter> filters, IEnumerable<IRuleSetOutput> outputs, IEnumerable<IRuleSetOutput> rejectOutputs)
        {
            mandatoryInputs.AddRange((inputs ?? Enumerable.Empty<IRuleSetInput>()).Where(i => i != null));
            mandatoryFilters.AddRange((filters ?? Enumerable.Empty<IRuleSetFilter>()).Where(f => f != null));
            mandatoryOutputs.AddRange((outputs ?? Enumerable.Empty<IRuleSetOutput>()).Where(o => o != null));
            mandatoryRejectOutputs.AddRange((rejectOutputs ?? Enumerable.Empty<IRuleSetOutput>()).Where(o => o != null));
            return this;
        }

        /// <summary>
        /// The outputs for inputs no rule matches.
        /// </summary>
        public RuleSetBuilder AddDefaultRule(IEnumerable<IRuleSetOutput> noMatchOutputs, IEnumerable<IRuleSetOutput> rejectOutputs, IEnumerable<IRuleSetOutput> errorOutputs)
        {
            defaultNoMatchOutputs = (noMatchOutputs ?? Enumerable.Empty<IRuleSetOutput>()).Where(o => o != null).ToList();
            defaultRejectOutputs = (rejectOutputs ?? Enumerable.Empty<IRuleSetOutput>()).Where(o => o != null).ToList();
            defaultErrorOutputs = (errorOutputs ?? Enumerable.Empty<IRuleSetOutput>()).Where(o => o != null).ToList();
            return this;
        }

        public RuleSetDto Build()
        {
            return Build(RuleSetBuilderOptions.Default);
        }

        public RuleSetDto Build(RuleSetBuilderOptions options)
        {
            var result = new RuleSetDto();
            var ids = new Dictionary<string, string>(StringComparer.Ordinal);

            string Register(IRuleSetItem item, Dictionary<string, RuleSetElementDto> target, string prefix)
            {
                var parameters = item.ToParameters() ?? new Dictionary<string, object>();
                // Only inputs with a userId key lose their name: AccessPropertyMatchInput always
                // writes one (empty text for null), DigitalInput never does, so digital input
                // names stay.
                if (options != RuleSetBuilderOptions.LocalMode && item is IRuleSetInput && parameters.ContainsKey("userId"))
                {
                    // Outside local mode the cloud keeps the names; the device only needs the hash of the user id.
                    parameters.Remove("name");
                }

                var element = new RuleSetElementDto { Type = item.Type, Parameters = parameters };
                // The key is the element's JSON after the name is removed, so outside local mode
                // two matches of the same access property that differ only in name share one id.
                var key = prefix + JsonConvert.SerializeObject(element, Formatting.None);
                if (!ids.TryGetValue(key, out var id))
                {
                    // Ids count up per dictionary in order of first registration: the first output
                    // is o0, a different one o1, and a repeat of the first gets o0 again. The
                    // prefix in the key keeps an input and an output with equal JSON apart.
                    id = prefix + target.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    ids[key] = id;
                    target[id] = element;
                }

                return id;
            }

            void AddRules(IEnumerable<IRuleSetInput> inputs, IEnumerable<IRuleSetFilter> filters, IEnumerable<IRuleSetOutput> outputs)
            {
                // Mandatory filters and outputs are appended to the rule's own, and Distinct drops
                // an id both contribute, so an equal time window in both is listed once. Filters,
                // outputs and reject outputs are registered before the inputs, which sets the
                // order ids are handed out.
                var filterIds = filters.Concat(mandatoryFilters).Select(f => Register(f, result.Filters, "f")).Distinct().ToList();
                var outputIds = outputs.Concat(mandatoryOutputs).Select(o => Register(o, result.Outputs, "o")).Distinct().ToList();
                var rejectIds = mandatoryRejectOutputs.Select(o => Register(o, result.Outputs, "o")).Distinct().ToList();
                foreach (var input in inputs)
                {
                    result.Rules.Add(new RuleDto
                    {
                        Input = Register(input, result.Inputs, "i"),
                        Filters = filterIds.ToList(),
                        Outputs = outputIds.ToList(),
                        RejectOutputs = rejectIds.ToList(),
                    });
                }
            }

            foreach (var (inputs, filters, outputs) in rules)
            {
                AddRules(inputs, filters, outputs);
            }

            if (mandatoryInputs.Count > 0)
            {
                // Mandatory inputs form one group with no filters or outputs of their own, so they
                // get only the mandatory filters, outputs and reject outputs.
                AddRules(mandatoryInputs, Enumerable.Empty<IRuleSetFilter>(), Enumerable.Empty<IRuleSetOutput>());
            }

            if (defaultNoMatchOutputs != null)
            {
                // Default outputs go into the same outputs dictionary as rule outputs, so an
                // output used both by a rule and by the default rule appears once.
                result.DefaultRule = new DefaultRuleDto
                {
                    NoMatchOutputs = defaultNoMatchOutputs.Select(o => Register(o, result.Outputs, "o")).Distinct().ToList(),
                    RejectOutputs = defaultRejectOutputs.Select(o => Register(o, result.Outputs, "o")).Distinct().ToList(),
                    ErrorOutputs = defaultErrorOutputs.Select(o => Register(o, result.Outputs, "o")).Distinct().ToList(),
                };
            }

            return result;
        }
    }
}
