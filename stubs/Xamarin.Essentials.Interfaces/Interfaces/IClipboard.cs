// Stands in for Xamarin.Essentials.Interfaces' IClipboard (the clipboard behind an interface).
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IClipboard
    {
        Task SetTextAsync(string text);
    }
}
