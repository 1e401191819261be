/*
 * Byte-sized flag set; only None is defined, so every bit is unnamed.
 */
using System;

namespace callerio.biOnyx.Shared.Models.Device
{
    [Flags]
    public enum ControllerDeviceOnboardingFeatures : byte
    {
        None = 0,
    }
}
