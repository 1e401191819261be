// Stands in for Xamarin.Essentials' DevicePlatform (the name of an operating system).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only Android and iOS are defined in this stub, while Xamarin.Essentials also defines others,
    /// such as UWP and Unknown.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string devicePlatform;

        private DevicePlatform(string devicePlatform)
        {
            if (string.IsNullOrWhiteSpace(devicePlatform))
            {
                throw new ArgumentNullException(nameof(devicePlatform));
            }

            this.devicePlatform = devicePlatform;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform?.GetHashCode() ?? 0;

        public override string ToString() => devicePlatform ?? string.Empty;
    }
}
