// Stands in for Xamarin.Essentials' Clipboard: the text copied is kept for this process and
// written to the standard error stream, where the user of this machine can take it.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        private static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            HostOutput.Write("Clipboard", value ?? string.Empty);
            return Task.CompletedTask;
        }
    }
}
