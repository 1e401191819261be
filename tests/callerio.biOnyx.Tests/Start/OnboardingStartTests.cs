/*
 * These tests drive the onboarding flow of a running app and check the pages, name suggestions and
 * connection state it leaves behind. The first test executes page commands on the app's main
 * thread through Run and waits for the loop to settle before each next step reads the current
 * page. The other two tests build a view model or wizard directly. Their collaborators are
 * DispatchProxy objects from Answering, which return configured values by member name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Views.AppIntro;
using callerio.biOnyx.Mobile.Views.Device.Search;
using callerio.biOnyx.Mobile.Views.Onboarding.NameDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard.LocalMode;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Tests.Cloud;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Navigation;
using Xunit;

namespace callerio.biOnyx.Tests.Start
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, so they take turns with the shared
    /// app's current page and with Console.Error.
    /// </summary>
    [Collection(nameof(StartedApp))]
    public class OnboardingStartTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public OnboardingStartTests(StartedApp app) => this.app = app;

        /// <summary>The local onboarding started from the intro page and left during the device search ends on the intro page once, with nothing thrown.</summary>
        [Fact]
        public void LocalOnboardingLeftDuringTheSearchEndsOnTheIntro()
        {
            // Console.Error is redirected so that anything written during navigation can be
            // searched for "Unhandled" at the end.
            var errors = new StringWriter();
            var output = Console.Error;
            Console.SetError(errors);
            try
            {
                // Each command is read from the current page's binding context at run time, so the
                // cast throws if navigation has not reached the expected page.
                Run(() => ((BionyxWelcomePageViewModel)PageText.CurrentPage().BindingContext).StartInitialOnboardingCommand);
                Run(() => ((BionyxWelcomeNewDeviceLocalPageViewModel)PageText.CurrentPage().BindingContext).ContinueCommand);
                // Confirming the search page first ensures the final intro-page check proves a
                // return, not a failure to leave.
                Assert.Equal("SearchDeviceForOnboardingPage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
                Run(() => ((SearchDevicePageOnboardingViewModel)PageText.CurrentPage().BindingContext).ExitCommand);
            }
            finally
            {
                // Restoring the writer in finally keeps later tests writing to the real stream,
                // even if a cast or assertion above throws.
                Console.SetError(output);
            }

            Assert.Equal("BionyxWelcomePage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
            Assert.DoesNotContain("Unhandled", errors.ToString(), StringComparison.Ordinal);
        }

        /// <summary>The name page opened without a device shows the Torredex suggestion for the wizard's Torredex device.</summary>
        [Fact]
        public async Task NamePageWithoutADeviceShowsTheTorredexSuggestionOfTheWizardsDevice()
        {
            // Property getters reach the proxy as methods named get_ plus the property name, so
            // the keys use that form.
            var state = new OnboardingStateService { SelectedDevice = Answering<IDeviceConnection>(("get_IsTorredex", true), ("get_OnboardingType", OnboardingDeviceType.DLine)) };
            var page = new NameDevicePageViewModel(Answering<IServiceClientProvider<IDeviceServiceClient>>(), Answering<IOnboardingWizard>(("get_StateService", state)),
                Answering<IUserInteractionService>(), Answering<IBaseServices>(), NullLogger<NameDevicePageViewModel>.Instance);
            string shown = null;
            // Only DeviceNameSuggestion changes update shown, and each one overwrites it. Any
            // other property change keeps the earlier value.
            page.PropertyChanged += (sender, args) => shown = args.PropertyName == nameof(page.DeviceNameSuggestion) ? page.DeviceNameSuggestion : shown;

            await page.InitializeAsync(new NavigationParameters { { "UseSuggestedDeviceNames", false } });

            Assert.Equal(Translations.TorredexController, shown);
        }

        /// <summary>Leaving the local onboarding after the device connection dropped leaves no current connection behind.</summary>
        [Fact]
        public async Task LocalOnboardingLeftAfterTheConnectionDroppedClearsTheCurrentConnection()
        {
            var appState = new AppStateService(DispatchProxy.Create<IPreferenceStorageService, WebhookJobTests.PreferencesProxy>());
            var wizard = new LmOnboardingDeviceWizard(new OnboardingStateService(), appState, Answering<INoBackupKeyManager>(), new TestConfiguration(), Answering<IKnownConnectedDevicesService>());
            // The connection is set after the wizard is built, so exiting must clear a connection
            // that the wizard did not create.
            appState.CurrentDeviceConnection = Answering<IDeviceConnection>();

            await wizard.ExitOnboardingAsync();

            Assert.Null(appState.CurrentDeviceConnection);
        }

        /// <summary>An object whose members give the values named, and otherwise do nothing.</summary>
        internal static T Answering<T>(params (string Member, object Value)[] values)
        {
            var proxy = DispatchProxy.Create<T, Answers>();
            // A repeated member name overwrites the earlier value, so the last pair wins.
            foreach (var (member, value) in values)
            {
                ((Answers)(object)proxy).Values[member] = value;
            }

            return proxy;
        }

        public class Answers : WebhookJobTests.NothingProxy
        {
            public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

            /// <summary>
            /// The lookup uses only the method name. Overloads therefore share one value, arguments
            /// are ignored, and unnamed members fall through to the base proxy.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                Values.TryGetValue(targetMethod.Name, out object value) ? value : base.Invoke(targetMethod, args);
        }

        void Run(Func<ICommand> command)
        {
            app.OnMainThread(() =>
            {
                command().Execute(null);
                // The returned 0 only gives the lambda a result. The command's own outcome is not
                // captured.
                return 0;
            });
            // Waiting for the loop to go idle lets queued navigation finish before the caller
            // inspects the current page.
            app.Loop.WaitIdle(1000, 30000);
        }
    }
}
