// Part of the Xamarin.Essentials stand-in: what the phone would show outside the app (a browser,
// another app, a share sheet) is written as a line to the standard error stream.
using System;

namespace Xamarin.Essentials
{
    internal static class HostOutput
    {
        public static void Write(string feature, string text)
            => Console.Error.WriteLine($"[{feature}] {text}");
    }
}
