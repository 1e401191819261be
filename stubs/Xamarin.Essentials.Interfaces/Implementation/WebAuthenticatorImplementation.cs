// Stands in for Xamarin.Essentials.Interfaces' WebAuthenticatorImplementation (IWebAuthenticator over the static WebAuthenticator).
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class WebAuthenticatorImplementation : IWebAuthenticator
    {
        public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions) => WebAuthenticator.AuthenticateAsync(webAuthenticatorOptions);
    }
}
