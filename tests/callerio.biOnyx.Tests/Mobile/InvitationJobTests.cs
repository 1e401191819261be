/*
 * Drives invitation flows in the app shared through the StartedApp fixture and the global
 * ContainerLocator container, so the tests share and change the same app state. One test runs a
 * local cloud API server, signs two users in through console input and sends an invitation. It
 * then checks that leaving the confirmation page with Back keeps the invitation pending. The other
 * tests check that cancelling the gallery picker turns camera scanning back on, and that an
 * invalid code accepted during plus onboarding leaves no pending invitation code on the startup
 * service.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Mobile.Views.Invitation.EnterInvitation;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Start;
using CloudApi;
using Prism.Ioc;
using Prism.Navigation;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class InvitationJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public InvitationJobTests(StartedApp app) => this.app = app;

        /// <summary>An invited user who leaves the invitation page with Back reaches the own system; the invitation stays pending.</summary>
        [Fact]
        public async Task InvitedUserLeavesTheInvitationPageWithBack()
        {
            // A free backend address from the cloud tests; the container's configuration is
            // pointed at it below, so the service clients reach this server.
            string backend = CloudJobTests.FreeBackend().ToString();
            var server = CloudApiServer.Create(backend);
            await server.StartAsync();
            // Sign-in is fed the user's address through Console.In, so the original reader is kept
            // here and restored in finally.
            TextReader input = Console.In;
            try
            {
                var container = ContainerLocator.Container;
                container.Resolve<DataAccessConfiguration>().ApplicationApiBackendUri = new Uri(backend);
                var authentication = container.Resolve<IAuthenticationService>();
                var appState = container.Resolve<IAppStateService>();
                var users = container.Resolve<IServiceClientProvider<IUserServiceClient>>();

                // Each sign-in puts the address line on console input, then sets the active user,
                // switches to BionyxMode, onboards and selects the user's own system, so later
                // calls act on that system.
                async Task<UserDTO> SignInAsync(string address)
                {
                    Console.SetIn(new StringReader(address + Environment.NewLine));
                    Assert.Equal(AuthenticationResultEnum.Success, await authentication.SignInAsync());
                    appState.SetActiveUser(authentication.GetUserContext().UserObjectId.Value);
                    appState.OnboardingMode = OnboardingMode.BionyxMode;
                    UserDTO user = await users.ServiceClient.OnboardUserAsync("en");
                    appState.CurrentSystemId = user.OwnSystemId;
                    return user;
                }

                UserDTO anna = await SignInAsync("anna@example.com");
                var invitations = container.Resolve<IServiceClientProvider<IInvitationServiceClient>>();
                // The invitation is for the inviting user's own system; signing out afterwards
                // lets the next sign-in switch to the invitee.
                await invitations.ServiceClient.SendInvitationSecureAsync(new InviteUserDTO("dora@example.com", UserRole.UserWithAppFunctions, anna.OwnSystemId.Value));
                await authentication.SignOutAsync();

                await SignInAsync("dora@example.com");
                // Single fails the test unless exactly one invitation is pending for the invitee.
                Guid invitationId = (await invitations.ServiceClient.GetAllPendingInvitationsForUserAsync()).Single().Id;
                var navigation = container.Resolve<INavigationServiceExt>();
                // Navigation and the page lookup run on the main thread, and the page type name is
                // read right after navigating.
                string shown = await app.OnMainThread(async () =>
                {
                    await navigation.NavigateAsync(NavigationConstants.Invitation.GetConfirmInvitationPage(invitationId));
                    return PageText.CurrentPage().GetType().Name;
                });
                app.Loop.WaitIdle(1000, 30000);
                Assert.Equal("ConfirmInvitationPage", shown);

                // SendBackButtonPressed goes through the page's own back handling, as the hardware
                // Back button would.
                app.OnMainThread(() => PageText.CurrentPage().SendBackButtonPressed());
                app.Loop.WaitIdle(1000, 30000);
                Assert.NotEqual("ConfirmInvitationPage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
                // Leaving with Back must not accept or decline the invitation: it is still the one
                // pending entry.
                Assert.Single(await invitations.ServiceClient.GetAllPendingInvitationsForUserAsync());
            }
            finally
            {
                // Restored even when an assert fails, because Console.In is process-wide and the
                // other tests in the collection use it too.
                Console.SetIn(input);
                await server.StopAsync();
            }
        }

        /// <summary>Cancelling the gallery picker on EnterInvitationScanPage turns camera scanning back on.</summary>
        [Fact]
        public async Task CancellingTheGalleryPickerScansAgain()
        {
            var viewModel = app.OnMainThread(() => ContainerLocator.Container.Resolve<EnterInvitationScanPageViewModel>());
            // OnNavigatedTo runs first so that the gallery command acts on a page that has been
            // navigated to; the returned value is ignored.
            app.OnMainThread(() => { viewModel.OnNavigatedTo(new NavigationParameters()); return viewModel.IsScanning; });
            // The command is awaited to completion on the main thread before IsScanning and IsBusy
            // are read.
            await app.OnMainThread(() => ((ICommandAdapter)viewModel.QrCodeFromGalleryCommand).ExecuteAsync(null));
            Assert.True(viewModel.IsScanning);
            Assert.False(viewModel.IsBusy);
        }

        /// <summary>An invalid code accepted on EnterInvitationCodePage after a valid one started plus onboarding is not handed to the sign-in.</summary>
        [Fact]
        public async Task InvalidCodeIsNotHandedToTheSignIn()
        {
            var container = ContainerLocator.Container;
            var authentication = container.Resolve<IAuthenticationService>();
            // The flow starts signed out, so a sign-in left behind by an earlier test in the
            // shared container is ended first.
            if (authentication.IsUserLoggedIn())
            {
                await authentication.SignOutAsync();
            }
            container.Resolve<IAppStateService>().OnboardingMode = OnboardingMode.UserPlusStartedNoBackupKey;
            var startup = container.Resolve<ApplicationStartupService>();
            // Cleared so that the final null check can only pass if accepting this code did not
            // store it.
            startup.PendingComfortmodeInvitationCode = null;
            var screen = app.OnMainThread(() => new PageText());
            var viewModel = app.OnMainThread(() => container.Resolve<EnterInvitationCodePageViewModel>());
            viewModel.InvitationCode = "12345";
            var accept = app.OnMainThread(() => ((ICommandAdapter)viewModel.AcceptCommand).ExecuteAsync(null));
            // Polls the rendered screen every 100 ms for up to 100 tries, about 10 seconds, until
            // the invalid-code message appears; it does not fail here if the message never shows.
            for (var tries = 0; !app.OnMainThread(() => screen.Render()).Contains(Translations.InvalidQrCodeMessage) && tries < 100; tries++)
            {
                await Task.Delay(100);
            }
            // Answers the shown message through PageText so that the accept command can finish.
            app.OnMainThread(() => screen.Execute("tap 1"));
            // Throws a TimeoutException, failing the test, if accepting has not finished within 30
            // seconds.
            await accept.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Null(startup.PendingComfortmodeInvitationCode);
        }
    }
}
