/*
 * Returns one of two implementations of a client interface, chosen by the app's current onboarding
 * mode. The mode is read again each time ServiceClient is accessed, so a mode change takes effect
 * on the next access. Each implementation is resolved from the global application's container only
 * when first needed, and that instance is reused after that.
 */
using System;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using Prism.Ioc;

namespace callerio.biOnyx.Mobile.Core.Services.Common
{
    /// <inheritdoc />
    public class ServiceClientProvider<TClientInterface, TBionyxModeImplementation, TLocalModeImplementation> : IServiceClientProvider<TClientInterface>
        where TBionyxModeImplementation : TClientInterface
        where TLocalModeImplementation : TClientInterface
    {
        private readonly IAppStateService appState;
        /// <summary>
        /// Each Lazy resolves its implementation on first use and returns that same instance on
        /// later uses, so switching modes swaps between two cached clients instead of creating new
        /// ones.
        /// </summary>
        private readonly Lazy<TLocalModeImplementation> localModeClient;
        private readonly Lazy<TBionyxModeImplementation> bionyxModeClient;

        public ServiceClientProvider(IAppStateService appStateService, IGlobalApplicationProvider globalApplicationProvider)
        {
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            // The container is fetched inside the factory, so nothing is resolved until a client
            // for that mode is first requested.
            localModeClient = new Lazy<TLocalModeImplementation>(() => globalApplicationProvider.GetContainer().Resolve<TLocalModeImplementation>());
            bionyxModeClient = new Lazy<TBionyxModeImplementation>(() => globalApplicationProvider.GetContainer().Resolve<TBionyxModeImplementation>());
        }

        /// <inheritdoc />
        public TClientInterface ServiceClient => ResolveClient();

        private TClientInterface ResolveClient()
        {
            // Any mode other than these two falls through the switch to the exception below.
            switch (appState.OnboardingMode)
            {
                case SetOnboardingMode.OnboardingMode.BionyxMode:
                {
                    return bionyxModeClient.Value;
                }

                case SetOnboardingMode.OnboardingMode.LocalNetworkMode:
                {
                    return localModeClient.Value;
                }
            }

            throw new InvalidOperationException($"No implementation for connection state [{appState.OnboardingMode}]");
        }
    }
}
