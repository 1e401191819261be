/*
 * Byte flags; Fingerprint is the top bit, 0b1000_0000, which is 128.
 */
using System;

namespace callerio.biOnyx.Shared.Models.Device
{
    [Flags]
    public enum IdentificationDeviceOnboardingFeatures : byte
    {
        None = 0,
        Fingerprint = 0b1000_0000,
    }
}
