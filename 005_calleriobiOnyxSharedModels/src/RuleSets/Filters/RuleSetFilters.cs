using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.RuleSets.Filters
{
    /// <summary>
    /// Blocks the rule: the input is recognised (and logged) but nothing is triggered.
    /// </summary>
    public sealed class InputDisabledFilter : IRuleSetFilter
    {
        public string Type => "inputDisabled";

        public Dictionary<string, object> ToParameters()
        {
            return new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Passes only inside one of the time windows.
    /// </summary>
    public sealed class TimeWindowFilter : IRuleSetFilter
    {
        public TimeWindowFilter(ISet<TimeWindowFilterItem> items)
        {
            Items = items ?? new HashSet<TimeWindowFilterItem>();
        }

        public string Type => "timeWindow";

        public ISet<TimeWindowFilterItem> Items { get; }

        public Dictionary<string, object> ToParameters()
        {
            return new Dictionary<string, object>
            {
                { "windows", Items.OrderBy(i => i.Start).ThenBy(i => i.End).ThenBy(i => (int)i.Weekdays).Select(i => i.ToParameters()).ToList() },
            };
        }
    }
}
