// Stands in for Xamarin.Essentials' Launcher (opening a URI in the app that handles it): this
// machine has no other apps, so the URI is written to the standard error stream.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            HostOutput.Write("Launcher", uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }
}
