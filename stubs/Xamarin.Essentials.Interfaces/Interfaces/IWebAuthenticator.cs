// Stands in for Xamarin.Essentials.Interfaces' IWebAuthenticator (the web sign-in behind an interface).
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IWebAuthenticator
    {
        Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions);
    }
}
