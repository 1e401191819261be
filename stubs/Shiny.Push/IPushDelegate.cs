// Stands in for Shiny.Push's IPushDelegate (the app's handler of push messages).
using System.Threading.Tasks;

namespace Shiny.Push
{
    public interface IPushDelegate
    {
        /// <summary>
        /// Called when the user opens the app through a push notification.
        /// </summary>
        Task OnEntry(PushNotification data);

        /// <summary>
        /// Called when a push message arrives.
        /// </summary>
        Task OnReceived(PushNotification data);

        /// <summary>
        /// Called when the push service hands out a new token.
        /// </summary>
        Task OnTokenRefreshed(string token);
    }
}
