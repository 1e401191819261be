// Stands in for Xamarin.Essentials.Interfaces' EmailImplementation (IEmail over the static Email).
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class EmailImplementation : IEmail
    {
    }
}
