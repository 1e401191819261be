using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Helpers
{
    /// <summary>
    /// Small helpers for logging and display.
    /// </summary>
    public static class CommonHelpers
    {
        /// <summary>
        /// The items in brackets, separated by commas: "[a, b]"; "null" for no list.
        /// </summary>
        public static string ToString<T>(IEnumerable<T> items)
        {
            if (items == null)
            {
                return "null";
            }

            return "[" + string.Join(", ", items.Select(i => i == null ? "null" : i.ToString())) + "]";
        }
    }
}
