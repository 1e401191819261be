// Stands in for Xamarin.Essentials.Interfaces' IEmail (the e-mail composer behind an interface).
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IEmail
    {
        Task ComposeAsync(EmailMessage message);
    }
}
