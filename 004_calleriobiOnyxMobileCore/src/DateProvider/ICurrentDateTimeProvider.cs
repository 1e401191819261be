using System;

namespace callerio.biOnyx.Shared.DateProvider
{
    /// <summary>
    /// Gives the current local date and time, so that callers can be handed another clock.
    /// </summary>
    public interface ICurrentDateTimeProvider
    {
        DateTime CurrentDateTime { get; }
    }
}
