/*
 * Backs the page shown after creating a new user fails, letting the user retry the creation or
 * leave for the dashboard's user overview. Navigation into the page supplies two permission flags,
 * which OnNavigatedTo stores in fields. OnRetryAsync then reads those flags to rebuild the user
 * rights and the parameters for the next page. The retry reuses the wizard's stored user step
 * result and group id, so the wizard must still hold them when retry runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddUserFailed
{
    public class AddUserFailedPageViewModel : PageViewModel
    {
        private readonly INewUserWizard newUserWizard;
        private readonly IServiceClientProvider<INewUserService> newUserServiceProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<AddUserFailedPageViewModel> logger;
        /// <summary>
        /// Reads the provider's client on each access; the null-forgiving operator only silences
        /// the compiler's null warning.
        /// </summary>
        private INewUserService NewUserService => newUserServiceProvider.ServiceClient!;

        /// <summary>
        /// Both flags stay false unless the navigation parameters supply them.
        /// </summary>
        private bool allowDevicesPersons = false;
        private bool allowBluetoothOpening = false;

        public ICommand RetryCommand { get; }

        public ICommand CancelCommand { get; }

        public AddUserFailedPageViewModel(INewUserWizard newUserWizard, IServiceClientProvider<INewUserService> newUserServiceProvider,
            IUserInteractionService userInteractionService, IBaseServices baseServices, ILogger<AddUserFailedPageViewModel> logger)
            : base(baseServices)
        {
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));
            this.newUserServiceProvider = newUserServiceProvider ?? throw new ArgumentNullException(nameof(newUserServiceProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.RetryCommand = this.CreateCommand(this.OnRetryAsync);
            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack with the dashboard and selects the user overview tab through the
            // query parameter.
            this.CancelCommand = this.CreateCommand(async () => await this.NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage"));
        }

        private async Task OnRetryAsync()
        {
            logger.LogInformation("Retry creating new user");
            try
            {
                // Passes the Bluetooth flag first and the devices-persons flag second, the same
                // order CreatedNewUser uses below.
                var userRights = this.newUserWizard.UserRightsToUserRole(this.allowBluetoothOpening, allowDevicesPersons);

                var createdUserId = await this.NewUserService.CreateNewUserAsync(this.newUserWizard.UserStepResult!, userRights, newUserWizard.GroupId);

                // The true argument marks the creation as successful, and the wizard returns the
                // parameters for the next page.
                var navigationParameters = this.newUserWizard.CreatedNewUser(true, createdUserId, this.allowBluetoothOpening, this.allowDevicesPersons);

                await this.NavigationService.NavigateAsync(navigationParameters);
            }
            catch (ForbiddenException)
            {
                // A forbidden response leads to the logged-out page instead of an error message.
                await this.NavigationService.NavigateAsync("UserLoggedOutPage");
            }
            catch (Exception ex)
            {
                // Any other failure is shown as a connection error, and the user stays on this
                // page so retry can be pressed again.
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters != null)
            {
                // These keys must match the ones the navigating page sets.
                parameters.TryGetValue("AllowDevicesPersons", out allowDevicesPersons);
                parameters.TryGetValue("AllowBluetoothOpening", out allowBluetoothOpening);
            }
        }
    }
}
