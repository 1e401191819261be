/*
 * Hands out a service client chosen by the app's onboarding mode. Each read of ServiceClient
 * checks the current mode and, only in bionyx mode, returns an implementation resolved from the
 * application container. That implementation is resolved lazily on first use and then reused,
 * while any other mode makes the read throw.
 */
using System;

using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;

using Microsoft.Extensions.DependencyInjection;

using Prism.Ioc;

namespace callerio.biOnyx.Mobile.Core.Services.Common
{
    /// <summary>
    /// Implementation of <see cref="IServiceClientProvider{TClientInterface}"/>.
    /// </summary>
    public class ServiceClientProvider<TClientInterface, TBionyxModeImplementation> : IServiceClientProvider<TClientInterface>
        where TBionyxModeImplementation : TClientInterface
    {
        /// <inheritdoc />
        public TClientInterface ServiceClient => ResolveClient();

        private readonly IAppStateService appState;
        private readonly Lazy<TBionyxModeImplementation> bionyxModeClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServiceClientProvider(IAppStateService appStateService, IGlobalApplicationProvider globalApplicationProvider)
        {
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            // The container is consulted only when the client is first needed, so resolution
            // happens at most once and not during construction.
            bionyxModeClient = new(() => globalApplicationProvider.GetContainer().Resolve<TBionyxModeImplementation>());
        }

        private TClientInterface ResolveClient()
        {
            // The mode is read on every access, so a change of mode after construction takes
            // effect on the next read.
            if (appState.OnboardingMode is SetOnboardingMode.OnboardingMode.BionyxMode)
                return bionyxModeClient.Value;
            else
                throw new InvalidOperationException($"No implementation for connection state [{appState.OnboardingMode}]");
        }
    }
}
