/*
 * Data format version; only Initial (0) exists, and it is also the default.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace callerio.biOnyx.Shared.Models.Device.FingerAccessProperty
{
    public enum FingerApAssocDataVersion
    {
        Initial = 0
    }
}
