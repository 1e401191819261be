/*
 * Holds two enums: enrollment stages numbered with gaps so that they ascend in order, and a signed
 * finger numbering in which the sign gives the hand and the magnitude the finger.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessProperty
{
    /// <summary>
    /// Possible States for an Enrollment Process in <see cref="IDevice"/>.
    /// </summary>
    public enum EnrollmentState
    {
        Unknown = 0,

        Initialized = 5,

        Started = 10,

        Completed = 30,

        /// <summary>
        /// Failed (90) sorts above Completed (30), so a check such as state &gt;= Completed also
        /// catches failures.
        /// </summary>
        Failed = 90
    }

    /// <summary>
    /// local copy of <see cref="biOnyx.Device.Vendor.BusinessLogic.Exchange.Enums.FingerIdentifier"/> to avoid
    /// a dependency between this project and the Vendor project.
    /// </summary>
    public enum FingerIdentifier
    {
        /// <summary>
        /// Each left finger is the negative of its right-hand counterpart, e.g. LeftRingFinger -4
        /// mirrors RightRingFinger 4, so negating a value swaps the hand.
        /// </summary>
        LeftLittleFinger = -5,
        LeftRingFinger = -4,
        LeftMiddleFinger = -3,
        LeftIndexFinger = -2,
        LeftThumb = -1,
        /// <summary>
        /// None is 0, so default(FingerIdentifier) is None.
        /// </summary>
        None = 0,
        RightThumb = 1,
        RightIndexFinger = 2,
        RightMiddleFinger = 3,
        RightRingFinger = 4,
        RightLittleFinger = 5,
        /// <summary>
        /// 127 lies outside the range -5 to 5 used by real fingers.
        /// </summary>
        UnknownEmDefault = 127,
        FingerIdNone = None,
        InvalidOrUnknown = UnknownEmDefault,
        LeftIndex = LeftIndexFinger,
        LeftIndexfinger = LeftIndexFinger,
        LeftLittle = LeftLittleFinger,
        LeftLittlefinger = LeftLittleFinger,
        LeftMiddle = LeftMiddleFinger,
        LeftMiddlefinger = LeftMiddleFinger,
        LeftRing = LeftRingFinger,
        LeftRingfinger = LeftRingFinger,
        RightIndex = RightIndexFinger,
        RightIndexfinger = RightIndexFinger,
        RightLittle = RightLittleFinger,
        RightLittlefinger = RightLittleFinger,
        RightMiddle = RightMiddleFinger,
        RightMiddlefinger = RightMiddleFinger,
        RightRing = RightRingFinger,
        RightRingfinger = RightRingFinger,
        /// <summary>
        /// Standard and Unknown both equal UnknownEmDefault (127), not 0, so an unset value is
        /// None, not Unknown.
        /// </summary>
        Standard = UnknownEmDefault,
        Unknown = UnknownEmDefault,
    }
}
