/*
 * Checks where enum values meet the code that acts on them: which client ServiceClientProvider
 * gives for an onboarding mode, which relay operation a door function offers and its action id,
 * and which ModificationState names the webhook summary validator accepts.
 */
using System;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.FormsServices.Essentials;
using callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Tests.Mobile;
using Prism.DryIoc;
using Prism.Ioc;
using Xunit;

namespace callerio.biOnyx.Tests.SharedModels
{
    public class EnumJoinTests
    {
        [Fact]
        public void ModesSetOnReconnectAndSignInResolveTheirClients()
        {
            var appState = new AppStateService(new PreferenceStorageService());
            appState.SetActiveUser(Guid.NewGuid());
            var container = new DryIocContainerExtension();
            container.RegisterSingleton<CloudClient>();
            container.RegisterSingleton<LocalClient>();
            // Both clients are singletons in the provider's container; the provider is expected to
            // choose between them from appState's OnboardingMode.
            var provider = new ServiceClientProvider<object, CloudClient, LocalClient>(appState, new ServiceClientProviderTests.Application(container));

            // The same provider is read after each mode change, so it has to check the mode on
            // every ServiceClient access, not once.
            appState.OnboardingMode = OnboardingMode.ValidFactoryProduced;
            var afterReconnect = provider.ServiceClient;
            appState.OnboardingMode = OnboardingMode.WaitingForCommand;
            var afterSignIn = provider.ServiceClient;

            Assert.IsType<LocalClient>(afterReconnect);
            Assert.IsType<CloudClient>(afterSignIn);
        }

        [Fact]
        public void TheRelayOperationOfferedForADoorIsListedOnceAndIsAnImpulse()
        {
            // Assert.Single requires exactly one offered operation for a door, and its action id
            // for 3 must be 32.
            var offered = Assert.Single(new FunctionTypeViewModel(FunctionTypeEnum.Door).GetPossibleOperations(1, null, null));

            Assert.Equal(32, RelayOperationHelper.GetActionId(3, offered.RelayOperation));
        }

        [Fact]
        public void TheActionWebhookSummaryValidatorTakesOnlyModificationStateNames()
        {
            var validator = new ActionWebhookSummaryDTOValidator();
            // All other fields are filled, so only the change to ModificationState decides the
            // result.
            var summary = new ActionWebhookSummaryDTO { IntegrationName = "Hub", LocationName = "Office", FunctionName = "Front door", ModificationState = "UpdateRequested" };

            Assert.True(validator.Validate(summary).IsValid);
            summary.ModificationState = "Renamed";
            Assert.False(validator.Validate(summary).IsValid);
        }

        /// <summary>
        /// Two distinct empty types let Assert.IsType tell the cloud client from the local one.
        /// </summary>
        public sealed class CloudClient
        {
        }

        public sealed class LocalClient
        {
        }
    }
}
