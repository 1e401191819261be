// Stands in for Xamarin.Essentials.Interfaces' ClipboardImplementation (IClipboard over the static Clipboard).
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class ClipboardImplementation : IClipboard
    {
        public Task SetTextAsync(string text) => Clipboard.SetTextAsync(text);
    }
}
