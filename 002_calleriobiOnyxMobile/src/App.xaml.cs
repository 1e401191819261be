/*
 * Bootstraps the Xamarin.Forms/Prism application and reacts to its lifecycle and incoming app
 * links. Initialize sets up the UI libraries and then resolves the shared services that OnResume
 * and OnSleep use. OnSleep records when the app went to the background, and OnResume compares that
 * time with a 30-minute window to decide whether to navigate to the automatic sign-out page. Deep
 * links are matched by host and path, their identifiers are passed to the startup service, and the
 * app then navigates to the welcome page after a short delay.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Helper.Extensions;
using callerio.biOnyx.Mobile.Core.AppLifecycle;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using AsyncAwaitBestPractices;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using System.Web;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sharpnado.Tabs;
using Color = Xamarin.Forms.Color;

namespace callerio.biOnyx.Mobile
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : FrameworkApplication
    {
        /// <summary>
        /// Compared ordinally, so case-sensitively, with a deep link's host; on a match the full
        /// link string is stored as the onboarding email host URL.
        /// </summary>
        private const string EMailHost = "links.mail.example";
        private AppLifecycleEvents appLifecycleEvents;

        protected override void Initialize()
        {
            Initializer.Initialize(false, false);
            Sharpnado.Shades.Initializer.Initialize(false, false);
            XF.Material.Forms.Material.Init(this);
            InitializeComponent();
            // This call runs after InitializeComponent so that Current.Resources already holds the
            // XAML-defined AccentColor, with Color.Default passed as the fallback.
            XF.Material.Forms.Material.Init(this, new XF.Material.Forms.Resources.MaterialConfiguration
            {
                ColorConfiguration = new XF.Material.Forms.Resources.MaterialColorConfiguration()
                {
                    Primary = Current.Resources.Get("AccentColor", Color.Default)
                }
            });

            base.Initialize();

            // Resolved only after base.Initialize, which prepares the Prism container; these
            // fields are used later by OnResume and OnSleep.
            appLifecycleEvents = Container.Resolve<AppLifecycleEvents>();
            preferenceStorageService = Container.Resolve<IPreferenceStorageService>();
            appStateService = Container.Resolve<IAppStateService>();

            Current.ModalPopped += OnModalPagePopped;


            // Any Slovak culture matches, whatever its region; only CurrentUICulture is replaced,
            // and CurrentCulture is left as it is.
            if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "sk") // We will use Czech date format.
            {                
                // This code is needed because Xamarin.Essentials.Localization (https://github.com/xamarin/Essentials/blob/4a7709875d514787ea0dba3571cf188a3535002f/Xamarin.Essentials.Shared/Localization/Localization.shared.cs#L78)
                // reads date format from CurrentUICulture  and if it doesn't find it then it generates default one.
                // This results in wrong resolution of date format in CalendarComponent which uses Xamarin.Essentials.Localization.
                // This issue in Essentials was reported https://github.com/xamarin/Essentials/issues/1197
                // Change Slovak culture to Czech so we can use Czech date format, but in our app we use SK language and from resx file we load slovak strings for our app
                CultureInfo.CurrentUICulture = new CultureInfo("cs");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            appLifecycleEvents.RaiseResume(this);
            // A missing biometric preference counts as enabled.
            if (preferenceStorageService != null && preferenceStorageService.GetPreference("IsBiometricEnabled", true))
            {
                // The timeout applies when there is no state service, when a user is signed in
                // (non-empty id), or when onboarding is finalizing and Bluetooth is required.
                if (appStateService == null || Guid.Empty != appStateService.ActiveUserId || (SetOnboardingMode.OnboardingMode.FinalizingOnboarding == appStateService.OnboardingMode && appStateService.BluetoothConnectionRequired))
                {
                    // Example: put in background at 10:00, resumed at 10:31, which is past 10:30,
                    // so the sign-out page is shown; resumed at 10:29, nothing happens. Before any
                    // OnSleep, the time counts from when the App instance was created.
                    if (DateTime.Now > AppPutInBackgroundTime.AddMinutes(OfflineMinutesBeforeAutomaticSignout))
                        NavigationService.NavigateAsync("AutomaticSignoutPage", null, null, Container.Resolve<NavigationConfiguration>().AnimationDefault);
                } 
            }
        }

        /// <summary>
        /// Local time, set on construction and refreshed by each OnSleep; OnResume measures the
        /// sign-out window from it.
        /// </summary>
        private DateTime AppPutInBackgroundTime = DateTime.Now;
        private bool WentToSleepBefore = false;

        /// <summary>
        /// Window in minutes between going to the background and resuming, after which OnResume
        /// navigates to the sign-out page.
        /// </summary>
        public const ushort OfflineMinutesBeforeAutomaticSignout = 30;
        private IPreferenceStorageService preferenceStorageService;
        private IAppStateService appStateService;

        protected override void OnSleep()
        {
            base.OnSleep();

            appLifecycleEvents.RaiseSleep(this);
            AppPutInBackgroundTime = DateTime.Now;
            WentToSleepBefore = true;
            // Both values are also persisted, so they survive in preferences beyond this
            // instance's fields.
            preferenceStorageService.SetPreference("AppPutInBackgroundTime", AppPutInBackgroundTime);
            preferenceStorageService.SetPreference("WentToSleepBefore", WentToSleepBefore);
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            if (uri is not null)
            {
                ParseDeeplinkInformation(uri);
            }
        }

        /// <summary>
        /// The checks are independent rather than exclusive, so one URI can set several startup
        /// values. Substring checks (Contains) accept extra path around the match, while Equals
        /// checks need the exact path. The welcome navigation is scheduled even when nothing
        /// matched.
        /// </summary>
        private void ParseDeeplinkInformation(Uri deepLinkRequested)
        {
            NameValueCollection deepLinkArgs = HttpUtility.ParseQueryString(deepLinkRequested.Query);
            var startupService = Container.Resolve<ApplicationStartupService>();

            /* Handle user invitation  */
            if(deepLinkRequested.AbsolutePath.Contains("onboarding/userinvitation", StringComparison.OrdinalIgnoreCase)) {
                startupService.SetUserInvitation();
            }

            /* Validate email confirmation id */
            if (deepLinkRequested.AbsolutePath.Contains("/onboarding/confirmation", StringComparison.OrdinalIgnoreCase))
            {
                string[] emailConfirmationPathSegments = deepLinkRequested.AbsolutePath.Split('/');
                // The identifier must be the last path segment, as in
                // /onboarding/confirmation/{guid}; with a trailing slash the last segment is
                // empty, TryParse fails, and nothing is set.
                if (Guid.TryParse(emailConfirmationPathSegments[emailConfirmationPathSegments.Length - 1], out Guid emailConfirmationID))
                {
                    startupService.SetEmailConfirmationId(emailConfirmationID);
                }
            }

            if (deepLinkRequested.AbsolutePath.Equals("/onboarding/invitation", StringComparison.OrdinalIgnoreCase)
                && Guid.TryParse(deepLinkArgs["id"], out Guid invitationId))
            {
                startupService.SetOnboardingInvitationId(invitationId);
                // The key is stored as given and is null when the ik parameter is absent.
                startupService.SetOnboardingInvitationKey(deepLinkArgs["ik"]);
            }
                
            /* Validate email base url */
            if (deepLinkRequested.Host.Equals(EMailHost, StringComparison.Ordinal))
            {
                startupService.SetOnboardingEmailHostUrl(deepLinkRequested.ToString());
            }

            /* Validate systemID */
            if (deepLinkRequested.AbsolutePath.Equals("/onboarding/start", StringComparison.OrdinalIgnoreCase)
                && Guid.TryParse(deepLinkArgs["systemId"], out Guid systemID))
            {
                startupService.SetOnboardingSystemId(systemID);
            }

            // Not awaited: the link handler returns right away, and any exception is handled by
            // SafeFireAndForget instead of being thrown here.
            DisplayUserWelcomeDelayedAsync().SafeFireAndForget();
        }


        /// <summary>
        /// Small delay before accessing the API so that all the services from the bootstrapper are initialized
        /// </summary>
        private async Task DisplayUserWelcomeDelayedAsync()
        {
            await Task.Delay(2000).ConfigureAwait(true);
            // The leading slash makes this an absolute Prism navigation that replaces the
            // navigation stack; the call is marshalled to the main thread because the continuation
            // after the delay is not guaranteed to be on it.
            MainThread.BeginInvokeOnMainThread(async () => await NavigationService.NavigateAsync($"/UserWelcomePage", null, null, Container.Resolve<NavigationConfiguration>().AnimationDefault).ConfigureAwait(true));
        }
        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
            // Registers the component-to-view-model mapping explicitly in addition to the base
            // convention.
            ViewModelLocationProvider.Register<NoCloudConnectedComponent, NoCloudConnectedComponentViewModel>();
        }

        /// <summary>
        /// Popping a modal page does not by itself invoke the view model hook, so this handler
        /// finds the page now on top under MainPage and calls OnAppearing if its view model derives
        /// from BasePageViewModel.
        /// </summary>
        private async void OnModalPagePopped(object sender, ModalPoppedEventArgs e)
        {
            var viewModel = PageUtilities.GetCurrentPage(Application.Current.MainPage)?.BindingContext;
            if(viewModel is BasePageViewModel basePageViewModel)
            {
                // Defers the call to a later continuation on the captured context instead of
                // running it inside the ModalPopped callback.
                await Task.Delay(millisecondsDelay: 1).ConfigureAwait(true);
                basePageViewModel.OnAppearing();
            }
            
        }

        /// <summary>
        /// Exposes the protected Prism NavigationService to callers outside the application class.
        /// </summary>
        public INavigationService GetNavigationService()
        {
            return NavigationService;
        }
    }
}
