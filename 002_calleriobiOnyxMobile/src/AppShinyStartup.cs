/*
 * Runs the app's startup in three stages: Configure fills the Shiny service collection,
 * ConfigureApp registers the Prism types, starts background registrations and keeps the navigation
 * settings, and RunApp opens the first page. RunApp reads the static NavigationConfiguration that
 * ConfigureApp sets, so ConfigureApp must run first.
 */
using DryIoc;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.FormsServices.Notification;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FFImageLoading;
using FFImageLoading.Cache;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using Shiny;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile
{
    public class AppShinyStartup : FrameworkStartup
    {
        /// <summary>
        /// Static so RunApp can read it; it stays null until ConfigureApp resolves it.
        /// </summary>
        public static NavigationConfiguration NavigationConfiguration { get; private set; }

        /// <summary>
        /// Fills the service collection before Prism and Forms start: the early services, logging, App Center and
        /// the BLE, push and notification modules. The platform adds its native services itself.
        /// </summary>
        public override void Configure(ILoggingBuilder builder, IServiceCollection services)
        {
            AppStartupHelper.AppCenterConfiguration();
            services.RegisterServicesNeededBeforePrismAndXamarinFormsInitialized();
            // The provider is built from the registrations made so far, so logging can only use
            // services added on the lines above.
            AppRegistrations.RegisterLogging(builder, services.BuildServiceProvider());
            services.UseBleClient();
            services.UsePush<PushNotificationDelegate>();
            services.UseNotifications<NotificationDelegate>();
        }

        public override void ConfigureApp(Application app, IContainerRegistry containerRegistry)
        {
            AppRegistrations.RegisterTypes(containerRegistry);

            // The returned task is already complete; the registrations themselves go on in the
            // background, so later startup steps must not depend on them being finished.
            AppStartupHelper.DoRegistrationsAsync(containerRegistry.GetContainer());

            // Resolved only after RegisterTypes has run.
            NavigationConfiguration = containerRegistry.GetContainer().Resolve<NavigationConfiguration>();
        }

        public override async Task RunApp(INavigationService navigator)
        {
            // The leading slash makes this an absolute navigation in Prism, so the welcome page
            // becomes the root of the stack.
            await navigator
                .NavigateAsync("/UserWelcomePage", animated: NavigationConfiguration.AnimationDefault)
                .ConfigureAwait(true);
        }
    }
}
