// Stands in for Xamarin.Essentials.Interfaces' ShareImplementation (IShare over the static Share).
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class ShareImplementation : IShare
    {
        public Task RequestAsync(ShareTextRequest request) => Share.RequestAsync(request);

        public Task RequestAsync(ShareFileRequest request) => Share.RequestAsync(request);
    }
}
