/*
 * Checks that ServiceClientProvider picks its client from the app state's onboarding mode each
 * time ServiceClient is read. BionyxMode gives the registered BionyxModeClient and
 * LocalNetworkMode gives the LocalModeClient. NotSet throws InvalidOperationException. The clients
 * are empty marker types, and the provider reaches a DryIoc container through the small
 * Application stub.
 */
using System;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.FormsServices.Essentials;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    public class ServiceClientProviderTests
    {
        [Fact]
        public void ClientFollowsTheModeOfTheAppState()
        {
            var appState = new AppStateService(new PreferenceStorageService());
            appState.SetActiveUser(Guid.NewGuid());
            var container = new DryIocContainerExtension();
            container.RegisterSingleton<BionyxModeClient>();
            container.RegisterSingleton<LocalModeClient>();
            var provider = new ServiceClientProvider<IClient, BionyxModeClient, LocalModeClient>(appState, new Application(container));

            appState.OnboardingMode = OnboardingMode.BionyxMode;
            var bionyxClient = provider.ServiceClient;
            appState.OnboardingMode = OnboardingMode.LocalNetworkMode;
            var localClient = provider.ServiceClient;
            // The mode is read again on each ServiceClient access, which is why one provider gives
            // three outcomes.
            appState.OnboardingMode = OnboardingMode.NotSet;

            Assert.IsType<BionyxModeClient>(bionyxClient);
            Assert.IsType<LocalModeClient>(localClient);
            Assert.Throws<InvalidOperationException>(() => provider.ServiceClient);
        }

        public interface IClient
        {
        }

        public sealed class BionyxModeClient : IClient
        {
        }

        public sealed class LocalModeClient : IClient
        {
        }

        /// <summary>
        /// Exposes only the container; asking it for navigation throws, and the provider never does
        /// so in this test.
        /// </summary>
        internal sealed class Application : IGlobalApplicationProvider
        {
            private readonly IContainerProvider container;

            public Application(IContainerProvider container) => this.container = container;

            public IContainerProvider GetContainer() => this.container;

            public INavigationService GetNavigationServiceFromApplication() => throw new NotSupportedException();
        }
    }
}
