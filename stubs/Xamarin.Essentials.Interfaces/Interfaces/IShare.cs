// Stands in for Xamarin.Essentials.Interfaces' IShare (the share sheet behind an interface).
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IShare
    {
        Task RequestAsync(ShareTextRequest request);

        Task RequestAsync(ShareFileRequest request);
    }
}
