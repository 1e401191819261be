using System;

namespace callerio.biOnyx.Shared.DateProvider
{
    /// <summary>
    /// The system clock in local time.
    /// </summary>
    public class CurrentDateTimeProvider : ICurrentDateTimeProvider
    {
        public DateTime CurrentDateTime => DateTime.Now;
    }
}
