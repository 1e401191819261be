// Stands in for PanCardView's collection extensions.
using System.Collections;

namespace PanCardView.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Counts the items of any sequence (0 for null).</summary>
        public static int Count(this IEnumerable collection)
        {
            if (collection == null)
            {
                return 0;
            }

            if (collection is ICollection list)
            {
                return list.Count;
            }

            var count = 0;
            var enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                count++;
            }

            return count;
        }
    }
}
