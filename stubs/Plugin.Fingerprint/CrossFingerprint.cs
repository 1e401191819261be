// Stands in for Plugin.Fingerprint's CrossFingerprint (the plugin's shared instance).
using System;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        private static readonly Lazy<IFingerprint> Implementation = new Lazy<IFingerprint>(() => new Fingerprint());

        public static IFingerprint Current => Implementation.Value;
    }
}
