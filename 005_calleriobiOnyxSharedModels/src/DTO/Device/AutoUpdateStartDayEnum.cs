/*
 * Days as bit flags; Monday | Friday gives 34, and no member is 0.
 */
using System;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [Flags]
    public enum AutoUpdateStartDayEnum
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
