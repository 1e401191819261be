/*
 * Tests of adding people and administrators to a system. UserJobTests builds its objects directly:
 * a command whose forward check says no, a locally kept system read from and saved to preferences
 * through StateSynchronizerLocalMode, and a two-user system run through Validate. UserPageJobTests
 * shares one started app and does all page and control work through OnMainThread, resolving pages
 * by their registered names and reading the results back on the test thread. Where a page's
 * collaborators matter, Answering builds them with fixed answers and a recording proxy stands in
 * for user interaction, so the test sees which interaction call the page makes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Essentials;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.Views;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewPerson.Add;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Mobile.Views.Users.UserDetail;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Core;
using callerio.biOnyx.Tests.Start;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials.Implementation;
using Xamarin.Forms;
using Xunit;
using static callerio.biOnyx.Tests.Start.OnboardingStartTests;
using static callerio.biOnyx.Tests.Start.StartedApp;

namespace callerio.biOnyx.Tests.Mobile
{
    /// <summary>
    /// Users and administrators: the wizard steps that add them and the local system they are
    /// kept in.
    /// </summary>
    public class UserJobTests
    {
        [Fact]
        public void StepThatCannotGoForwardDoesNotRun()
        {
            int runs = 0;
            // CreateCommand takes the action and a forward check; with the check returning false,
            // Execute must not call the action, so runs has to stay 0.
            var command = new Step().CreateCommand<object>(_ => { runs++; return Task.CompletedTask; }, _ => false);

            command.Execute(null);

            Assert.Equal(0, runs);
        }

        [Fact]
        public async Task ChangeThatFailsValidationLeavesTheKeptSystem()
        {
            // Preferences, app state and synchronizer are built by hand, so this test needs no
            // started app.
            var preferences = new PreferenceStorageService();
            // A random serial number gives the kept system a preference key that no other test
            // writes; the synchronizer is expected to find the system through
            // CurrentDeviceConnection.
            var appState = new AppStateService(preferences) { CurrentDeviceConnection = new DeviceConnectionMock { SerialNumber = Guid.NewGuid().ToString("N") } };
            var system = new LocalModeSystem(Guid.NewGuid()) { SchemaVersion = LocalModeSystem.LatestSchemaVersion };
            system.Users.Add(new User(Guid.NewGuid()) { Name = "Anna", Role = UserRole.Administrator });
            // The system is stored as JSON under "LocalModeSystem_" plus that serial; the first
            // load below has to return it for the rest of the test to mean anything.
            preferences.SetPreferenceByValue("LocalModeSystem_" + appState.CurrentDeviceConnection.SerialNumber, JsonConvert.SerializeObject(system));
            var synchronizer = new StateSynchronizerLocalMode(appState, new SecureStorageService(), preferences, new DeviceInfoImplementation(), NullLogger<StateSynchronizerLocalMode>.Instance);

            LocalModeSystem kept = await synchronizer.LoadFromCacheAsync();
            // A user with an empty name is added to the loaded copy; SaveAsync is expected to
            // reject it, and any exception type is accepted.
            kept.Users.Add(new User(Guid.NewGuid()) { Name = string.Empty });
            await Assert.ThrowsAnyAsync<Exception>(() => synchronizer.SaveAsync(kept));

            // Loading again, instead of reusing kept, shows that neither the failed save nor the
            // change made to the loaded object reached the cache: only Anna may be there.
            Assert.Equal("Anna", Assert.Single((await synchronizer.LoadFromCacheAsync()).Users).Name);
        }

        [Fact]
        public void LocalUserAddedAndJoinedWithAnInvitationValidates()
        {
            // Two users, one of each role, each get a mobile client and one access property of a
            // different type; the test has no assertion, so it passes when Validate returns
            // without throwing.
            var system = new LocalModeSystem(Guid.NewGuid()) { SchemaVersion = LocalModeSystem.LatestSchemaVersion };
            foreach (var (name, role, type) in new[] { ("Anna", UserRole.Administrator, AccessPropertyTypeEnum.Smartphone), ("Carla", UserRole.User, AccessPropertyTypeEnum.NavigatorFinger) })
            {
                var user = new User(Guid.NewGuid()) { Name = name, Role = role };
                user.MobileClients.Add(new MobileClient(Guid.NewGuid()) { DeviceName = "Phone", DeviceType = "Phone", AccessToken = new TokenReference(Guid.NewGuid().ToString("N")) });
                system.Users.Add(user);
                // The access property is tied to its user through user.Id, so each user owns
                // exactly one.
                system.AccessProperties.Add(new AccessProperty(Guid.NewGuid(), user.Id, type));
            }

            system.Validate();
        }

        /// <summary>
        /// Step declares no members, so the command under test comes only from what BindableBase
        /// and ICommandExecutionContext provide.
        /// </summary>
        private sealed class Step : BindableBase, ICommandExecutionContext
        {
        }
    }

    [Collection(nameof(StartedApp))]
    public class UserPageJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public UserPageJobTests(StartedApp app) => this.app = app;

        [Fact]
        public void EveryRoleTileOfThePersonPageCanBeTappedAndIsNamed()
        {
            var tiles = app.OnMainThread(() =>
            {
                // The page is resolved by its registered name, as navigation resolves it, and
                // SetAutowireViewModel gives it its view model without navigating.
                var page = (Page)ContainerLocator.Container.Resolve(typeof(object), "AddNewPersonPage");
                ViewModelLocator.SetAutowireViewModel(page, true);
                // Each child of the first FlexLayout counts as a tile; a tile passes when it has a
                // tap recognizer and some element in it, itself included, is a label with text.
                return Descendants(page).OfType<FlexLayout>().First().Children
                    .Select(tile => tile.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && Descendants(tile).OfType<Label>().Any(l => !string.IsNullOrEmpty(l.Text)))
                    .ToList();
            });
            // NotEmpty keeps the check from passing vacuously when the layout has no tiles.
            Assert.NotEmpty(tiles);
            Assert.All(tiles, Assert.True);
        }

        [Fact]
        public void ForwardCheckOfAWrongTimeWindowKeepsTheEnteredDates()
        {
            var (allowed, from) = app.OnMainThread(() =>
            {
                var page = (Page)ContainerLocator.Container.Resolve(typeof(object), "AddNewPersonPage");
                ViewModelLocator.SetAutowireViewModel(page, true);
                var viewModel = (AddNewPersonPageViewModel)page.BindingContext;
                // An administrator with an active scope valid from today plus 3 days to today plus
                // 1 day ends two days before it starts; the forward check must refuse it and leave
                // the start date as entered instead of correcting it.
                viewModel.SelectedRoleType = viewModel.RoleTypes.Find(role => role.UserRole == UserRole.Administrator);
                viewModel.IsScopeActive = true;
                viewModel.PermissionsValidFrom = DateTime.Today.AddDays(3);
                viewModel.PermissionsValidTo = DateTime.Today.AddDays(1);
                return (viewModel.StepForwardCommand.CanExecute(null), viewModel.PermissionsValidFrom);
            });
            Assert.False(allowed);
            Assert.Equal(DateTime.Today.AddDays(3), from);
        }

        [Fact]
        public void RightsSwitchHandsOnItsNewState()
        {
            var handed = app.OnMainThread(() =>
            {
                object state = null;
                // Toggling the one Switch inside the card's StackLayout must hand the switch's new
                // state, true, to the command as its parameter; state is a boxed object, and
                // Assert.Equal compares it by value.
                var card = new SwitchCard { Command = new Command<object>(s => state = s) };
                ((StackLayout)card.Content).Children.OfType<Switch>().Single().IsToggled = true;
                return state;
            });
            Assert.Equal(true, handed);
        }

        [Fact]
        public void NewUserWizardStartsOnItsFirstStepWhereTheRightsAreChosen()
        {
            var firstStep = app.OnMainThread(() =>
            {
                // StartNewUser gives the URL of the wizard's first page; resolving it as a
                // registered name needs it to be a plain page name, and that page must report
                // IsFirstStep.
                var start = ContainerLocator.Container.Resolve<INewUserWizard>().StartNewUser();
                return ((WizardStepPage)ContainerLocator.Container.Resolve(typeof(object), start.NavigationUrl)).IsFirstStep;
            });
            Assert.True(firstStep);
        }

        [Fact]
        public void IdentificationCardReportsItsChangedImageSizeUnderEachName()
        {
            var (height, width) = app.OnMainThread(() =>
            {
                var card = new IdentificationCardContent();
                var image = new Image();
                image.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(IdentificationCardContent.ImageHeight), source: card));
                image.SetBinding(VisualElement.WidthRequestProperty, new Binding(nameof(IdentificationCardContent.ImageWidth), source: card));
                // Different numbers for height and width show that each binding reads its own
                // property; with equal numbers, swapped notifications would go unnoticed.
                card.ImageHeight = 69;
                card.ImageWidth = 71;
                return (image.HeightRequest, image.WidthRequest);
            });
            Assert.Equal((69d, 71d), (height, width));
        }

        [Fact]
        public void WizardStepNavigationReportsItsResult()
        {
            var navigation = ContainerLocator.Container.Resolve<INavigationServiceExt>();
            // The same navigation is started once on the main loop and once from a pool thread;
            // both tasks are waited for on the test thread, which leaves the main loop free to run
            // them.
            var onMain = app.OnMainThread(() => navigation.NavigateAsync(new WizardNavigationResult("BionyxWelcomeNewDeviceLocalPage")));
            var offMain = Task.Run(() => navigation.NavigateAsync(new WizardNavigationResult("BionyxWelcomeNewDeviceLocalPage")));
            Assert.True(onMain.Wait(30000) && offMain.Wait(30000));
            // Result is null-checked, and Assert.True on a null bool? fails, so a missing result
            // counts as a failure.
            Assert.True(onMain.Result?.Success);
            Assert.True(offMain.Result?.Success);
        }

        /// <summary>
        /// Back in local mode on the page of a person whom the phone's kept system no longer holds
        /// (another phone removed him), the page stays and shows a data access error.
        /// </summary>
        [Fact]
        public void LocalUserPageOfAPersonTheKeptSystemLacksShowsAnError()
        {
            // The app state answers its OnboardingMode getter with local network mode, and the
            // same object is handed in through IBaseServices, so both routes see local mode.
            var state = Answering<IAppStateService>(("get_OnboardingMode", OnboardingMode.LocalNetworkMode));
            var kept = new LocalModeSystem(Guid.NewGuid());
            // The kept system holds only Anna, while the page below shows Xaver with a fresh id,
            // so the person the page is about is absent from it.
            kept.Users.Add(new User(Guid.NewGuid()) { Name = "Anna" });
            var interaction = DispatchProxy.Create<IUserInteractionService, WebhookJobTests.RecordingProxy>();
            app.OnMainThread(() =>
            {
                var page = new UserDetailPageViewModel(Answering<IServiceClientProvider<IUserServiceClient>>(), Answering<IAuthenticationService>(), state, interaction,
                    Answering<IServiceClientProvider<IAccessPointServiceClient>>(), Answering<IBaseServices>(("get_appStateService", state)), Answering<IServiceClientProvider<IEnrollAccessPropertyWizard>>(),
                    Answering<IServiceClientProvider<ISystemServiceClient>>(), Answering<IServiceClientProvider<IAccessPropertyServiceClient>>(), Answering<IServiceClientProvider<IDeviceServiceClient>>(),
                    Answering<IServiceClientProvider<IDeviceRulesServiceClient>>(),
                    new LocalModeJobTests.Provided<IStateSynchronizer>(Answering<IStateSynchronizer>((nameof(IStateSynchronizer.LoadFromCacheAsync), Task.FromResult(kept)))),
                    NullLogger<UserDetailPageViewModel>.Instance, Answering<ISystemKeyHandlingService>())
                {
                    UserDetail = new UserDetailViewModel(new UserDetailsDTO { User = new UserDTO { UserId = Guid.NewGuid(), DisplayName = "Xaver" } }),
                };
                // OnNavigatedTo is called directly, and the recorded calls are read as soon as
                // OnMainThread returns, with no wait, so the error has to be recorded by then.
                page.OnNavigatedTo(new NavigationParameters());
                return 0;
            });
            // Exactly one interaction call may be made, and it must be DisplayErrorAsync.
            Assert.Equal(nameof(IUserInteractionService.DisplayErrorAsync), Assert.Single(((WebhookJobTests.RecordingProxy)(object)interaction).Calls));
        }

        /// <summary>Back on a person's smartphone page from its functions, the check for the signed-in user still knows her.</summary>
        [Fact]
        public async Task SmartphonePageKeepsTheSignedInUserAfterItsFunctions()
        {
            // The view model is resolved and driven on the main loop; each task it returns is
            // awaited on the test thread.
            var viewModel = app.OnMainThread(() => ContainerLocator.Container.Resolve<SmartphonePageViewModel>());
            // The first arrival hands in the selected user and the signed-in CurrentUser, as
            // opening the page does.
            await app.OnMainThread(() => viewModel.HandleOnNavigatedToAsync(new NavigationParameters { { "SelectedUserId", Guid.NewGuid() }, { "CurrentUser", new UserDTO { UserId = Guid.NewGuid() } } }));
            // The second arrival carries no parameters, as coming back from the functions does; it
            // must not drop the stored CurrentUser.
            await app.OnMainThread(() => viewModel.HandleOnNavigatedToAsync(new NavigationParameters()));
            // The private check is called through reflection, and false is the result expected
            // while the signed-in user is still known.
            var reconnected = await app.OnMainThread(() => (Task<bool>)typeof(SmartphonePageViewModel).GetMethod("ReconnectIfCurrentUserChangedAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, null));
            Assert.False(reconnected);
        }
    }
}
