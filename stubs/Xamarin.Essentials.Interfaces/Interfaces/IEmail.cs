// Stands in for Xamarin.Essentials.Interfaces' IEmail (the e-mail composer behind an interface).
namespace Xamarin.Essentials.Interfaces
{
    public interface IEmail
    {
    }
}
