// Stands in for Xamarin.Essentials' ShareTextRequest (text handed to the share sheet).
namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }
    }
}
