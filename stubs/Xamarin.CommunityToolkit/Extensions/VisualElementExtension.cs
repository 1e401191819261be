// Stands in for Xamarin.CommunityToolkit's toast extension (no platform toast here: the message goes to standard output).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        /// <summary>Shows a short message for the given time; here it is written to standard output.</summary>
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
        {
            Console.WriteLine($"[toast] {message}");
            return Task.CompletedTask;
        }
    }
}
