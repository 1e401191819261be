// Stands in for Xamarin.Essentials.Interfaces' EmailImplementation (IEmail over the static Email).
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class EmailImplementation : IEmail
    {
        public Task ComposeAsync(EmailMessage message) => Email.ComposeAsync(message);
    }
}
