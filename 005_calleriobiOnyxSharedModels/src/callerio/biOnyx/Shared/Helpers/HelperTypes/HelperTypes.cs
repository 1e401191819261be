using System;

namespace callerio.biOnyx.Shared.Helpers.HelperTypes
{
    /// <summary>
    /// Holds exactly one of two values: a left one or a right one.
    /// </summary>
    public class Either<TLeft, TRight>
    {
        private readonly TLeft left;
        private readonly TRight right;

        public Either(TLeft left)
        {
            this.left = left;
            IsLeft = true;
        }

        public Either(TRight right)
        {
            this.right = right;
            IsLeft = false;
        }

        public bool IsLeft { get; }

        public bool IsRight => !IsLeft;

        /// <summary>
        /// The left value; the default when the right one is held.
        /// </summary>
        public TLeft LeftOrDefault()
        {
            return IsLeft ? left : default;
        }

        /// <summary>
        /// The right value; the default when the left one is held.
        /// </summary>
        public TRight RightOrDefault()
        {
            return IsLeft ? default : right;
        }

        public TResult Match<TResult>(Func<TLeft, TResult> onLeft, Func<TRight, TResult> onRight)
        {
            return IsLeft ? onLeft(left) : onRight(right);
        }
    }

    /// <summary>
    /// An enum value with the title to show for it (for pickers).
    /// </summary>
    public class EnumTitle<TEnum> where TEnum : struct, Enum
    {
        public TEnum? Enum { get; set; }

        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// Outcome of a validation: whether it passed, and a text telling why not (or the validated value).
    /// </summary>
    public class ValidationResponse
    {
        public bool Successful { get; set; }

        public string Information { get; set; }
    }
}
