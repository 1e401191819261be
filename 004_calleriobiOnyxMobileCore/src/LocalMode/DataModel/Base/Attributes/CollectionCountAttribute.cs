/*
 * Validation attribute that bounds how many items a collection value holds. It counts through
 * ICollection.Count when that is available and otherwise by enumerating the whole sequence.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes
{
    using System;
    using System.Collections;
    using System.ComponentModel.DataAnnotations;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class CollectionCountAttribute : ValidationAttribute
    {
        public int MaximumCount { get; }

        /// <summary>
        /// Can only be set with named attribute syntax, e.g. [CollectionCount(20, MinimumCount =
        /// 0)]; it defaults to 0.
        /// </summary>
        public int MinimumCount { get; set; }

        public CollectionCountAttribute(int maximumCount)
        {
            this.MaximumCount = maximumCount;
            this.MinimumCount = 0;
        }

        public override bool IsValid(object value)
        {
            // A null collection counts as valid, so it is Required on the same property that makes
            // a missing set fail.
            if (value == null)
            {
                return true;
            }

            var count = GetCount(value);

            // Both bounds are inclusive: with a maximum of 2, counts 0, 1 and 2 pass and 3 fails.
            return count >= this.MinimumCount && count <= this.MaximumCount;
        }

        public static int GetCount(object value)
        {
            if (value is ICollection collection)
            {
                return collection.Count;
            }

            // Sequences that are not collections, such as LINQ queries, are walked once to count
            // them, which runs any deferred work they carry.
            if (value is IEnumerable enumerable)
            {
                var result = 0;

                foreach (var _ in enumerable)
                {
#pragma warning disable S127 // "for" loop stop conditions should be invariant.
                    result++;
#pragma warning restore S127 // "for" loop stop conditions should be invariant.
                }

                return result;
            }

            // Values that are not enumerable, such as an int, throw instead of failing validation.
            throw new NotSupportedException($"The {nameof(CollectionCountAttribute)} does not support values of type {value?.GetType().FullName ?? "null"}.");
        }
    }
}
