// Part of the Shiny.BluetoothLE stand-in: UUIDs are reported as lower-case GUID strings, as the
// phone's radio reports them.
using System;

namespace Shiny.BluetoothLE
{
    internal static class BleUuid
    {
        public static string Normalize(string uuid)
            => Guid.TryParse(uuid, out Guid guid) ? guid.ToString() : uuid?.ToLowerInvariant();

        public static bool AreEqual(string a, string b)
            => string.Equals(Normalize(a), Normalize(b), StringComparison.Ordinal);
    }
}
