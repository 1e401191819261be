/*
 * Does startup work off the caller's path. DoRegistrationsAsync starts a background task and
 * returns at once. That task hooks sign-in so app state is set up again and the image cache is
 * cleared, then registers for notifications. AppCenterConfiguration starts App Center with
 * analytics and crash reporting.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using AsyncAwaitBestPractices;
using DryIoc;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.PushNotification;
using FFImageLoading;
using FFImageLoading.Cache;
using Prism.DryIoc;
using System.Threading.Tasks;
using Prism.Ioc;
using Shiny;

namespace callerio.biOnyx.Mobile
{
    public class AppStartupHelper
    {
        public static Task DoRegistrationsAsync(IContainer container)
        {
            // SafeFireAndForget runs the task without awaiting it, so its exceptions never reach
            // the caller.
            DoBackgroundRegistrationsAsync(container).SafeFireAndForget();

            return Task.CompletedTask;
        }

        static async Task DoBackgroundRegistrationsAsync(IContainer container)
        {
            // Yields for 100 ms so the rest of this method runs after DoRegistrationsAsync has
            // returned.
            await Task.Delay(100).ConfigureAwait(false);

            // The authentication service comes from the Shiny host, while the notification service
            // below comes from the DryIoc container.
            var authService = ShinyHost.Resolve<IAuthenticationService>();

            if (authService is not null)
            {
                authService.UserSignedIn += async (sender, args) =>
                {
                    AppRegistrations.InitializeAppState(args, container);

                    // Runs after the state is set up, so images cached before sign-in are dropped.
                    await ImageService.Instance.InvalidateCacheAsync(CacheType.All).ConfigureAwait(true);
                };
            }

            var notificationRegistrationService = container.Resolve<NotificationRegistrationService>();

            notificationRegistrationService?.Register();
        }

        public static void AppCenterConfiguration()
        {
            AppCenter.Start("ios=<APPCENTER_IOS_SECRET>;" +
                "uwp=<APPCENTER_UWP_SECRET>;" +
                "android=<APPCENTER_ANDROID_SECRET>",
                typeof(Analytics), typeof(Crashes)
            );
        }
    }
}
