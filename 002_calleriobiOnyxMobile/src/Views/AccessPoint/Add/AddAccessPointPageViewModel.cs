/*
 * View model for the first page of adding an access point. The user either types a name or picks a
 * suggestion, and a type can be chosen on the icon page. ContinueAsync checks the name with the
 * service, stores name and type in the shared wizard data, creates the access point, and then goes
 * wherever the wizard says. The typed name and the selected suggestion clear each other, and
 * ContinueCommand re-checks CanContinue whenever either one changes. InitializeAsync shows the
 * Home and Garage suggestions only when the current system has no access points yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add
{
    public class AddAccessPointPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IAddAccessPointWizard addAccessPointWizard;
        private readonly IUserInteractionService userInteractionService;

        private bool showAccessPointSuggestions;
        private string accessPointName;
        private AccessPointTypeEnum accessPointType;
        private AccessPointOverviewDTO selectedAccessPointSuggestion;
        private List<AccessPointOverviewDTO> accessPointSuggestions;

        /// <summary>
        /// The client is fetched from the provider on each access rather than cached in a field.
        /// </summary>
        private IAccessPointServiceClient AccessPointClient => this.accessPointClientProvider.ServiceClient;

        public bool ShowAccessPointSuggestions
        {
            get => this.showAccessPointSuggestions;
            set => this.SetProperty(ref this.showAccessPointSuggestions, value);
        }

        public string AccessPointName
        {
            get => this.accessPointName;
            // A non-blank name deselects any suggestion. Blank or whitespace input keeps the
            // selection, so the suggestion setter below can empty the name without undoing itself.
            set
            {
                this.SetProperty(ref this.accessPointName, value);
                if (!string.IsNullOrWhiteSpace(this.AccessPointName))
                {
                    this.SelectedAccessPointSuggestion = null;
                }
            }
        }

        public AccessPointTypeEnum AccessPointType
        {
            get => this.accessPointType;
            set => this.SetProperty(ref this.accessPointType, value);
        }

        public List<AccessPointOverviewDTO> AccessPointSuggestions
        {
            get => this.accessPointSuggestions;
            set => this.SetProperty(ref this.accessPointSuggestions, value);
        }

        public AccessPointOverviewDTO SelectedAccessPointSuggestion
        {
            get => this.selectedAccessPointSuggestion;
            set
            {
                // Choosing a suggestion empties the typed name. That empty string fails the
                // non-blank check in the name setter, so the selection stays. Setting null leaves
                // the typed name untouched.
                this.SetProperty(ref this.selectedAccessPointSuggestion, value);
                if (this.SelectedAccessPointSuggestion is not null)
                {
                    this.AccessPointName = string.Empty;
                }
            }
        }

        public ICommand ContinueCommand { get; }

        public ICommand BackCommand { get; }

        public ICommand SelectIconCommand { get; }

        public AddAccessPointPageViewModel(
            IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            IAddAccessPointWizard addAccessPointWizard,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<AddAccessPointPageViewModel> logger)
            : base(baseServices)
        {
            this.accessPointClientProvider =
                accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));

            this.addAccessPointWizard =
                addAccessPointWizard ?? throw new ArgumentNullException(nameof(addAccessPointWizard));

            this.userInteractionService =
                userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            // ObservesProperty raises CanExecuteChanged when either property changes, so the
            // command's enabled state follows both typing and selecting.
            this.ContinueCommand = this.CreateCommand(this.ContinueAsync, this.CanContinue)
                .ObservesProperty(() => this.AccessPointName)
                .ObservesProperty(() => this.SelectedAccessPointSuggestion);
            this.BackCommand = this.CreateCommand(this.BackAsync);
            this.SelectIconCommand = this.CreateCommand(this.SelectIconAsync);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Home is the default before loading. OnNavigatedTo later replaces it with the type
            // sent back from the icon page.
            this.AccessPointType = AccessPointTypeEnum.Home;

            try
            {
                var assignedAccessPoints = await this.AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync();
                // If the call throws, this line never runs and the flag keeps its previous value,
                // so suggestions stay hidden after a failed load.
                this.ShowAccessPointSuggestions = !assignedAccessPoints.Any();
            }
            catch (ForbiddenException)
            {
                // ForbiddenException is treated as a lost session, so the user is sent to the
                // logged-out page instead of seeing an error.
                await this.NavigationService.NavigateAsync("UserLoggedOutPage");
            }
            catch (Exception e)
            {
                await this.userInteractionService.DisplayErrorAsync(
                    Translations.DataAccessErrorTitle,
                    Translations.DataAccessErrorMessage,
                    e);
            }

            if (this.ShowAccessPointSuggestions)
            {
                this.AccessPointSuggestions = new List<AccessPointOverviewDTO>
                {
                    new AccessPointOverviewDTO
                    {
                        Name = Translations.AssignAccessPointHomeSuggestion,
                        AccessPointType = AccessPointTypeEnum.Home
                    },
                    new AccessPointOverviewDTO
                    {
                        Name = Translations.AssignAccessPointGarageSuggestion,
                        AccessPointType = AccessPointTypeEnum.Garage
                    }
                };
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The type changes only when the parameter is present and holds an
            // AccessPointTypeEnum. Any other navigation keeps the current type.
            if (parameters.TryGetValue(PageParameters.SelectedType, out AccessPointTypeEnum type))
            {
                this.AccessPointType = type;
            }
        }

        private bool CanContinue()
        {
            // Either condition is enough. For example, a selected Garage suggestion enables
            // Continue even though the name is empty.
            return DisplayNameValidator.IsValid(this.AccessPointName) || this.SelectedAccessPointSuggestion is not null;
        }

        private async Task ContinueAsync()
        {
            this.IsBusy = true;
            // Trim runs before the suggestion check. When a suggestion is selected the name was
            // set to an empty string, so nothing is lost.
            var name = this.AccessPointName.Trim();
            var type = this.AccessPointType;
            // A selected suggestion takes precedence for both values. Picking Garage sends the
            // translated Garage name with type Garage, whatever AccessPointType holds.
            if (this.SelectedAccessPointSuggestion is not null)
            {
                name = this.SelectedAccessPointSuggestion.Name;
                type = this.SelectedAccessPointSuggestion.AccessPointType;
            }

            try
            {
                // Only NameAlreadyUsed stops the flow here. Every other result goes on to
                // creation.
                var validationResult = await this.AccessPointClient.ValidateAccessPointAssignmentAsync(name);
                if (validationResult == AccessPointValidationResultEnum.NameAlreadyUsed)
                {
                    // IsBusy is cleared before the dialog is awaited so the page is not left busy
                    // while the user reads it.
                    this.IsBusy = false;
                    await this.userInteractionService.DisplayDialogAsync(
                        Translations.AccessPointAlreadyExistsTitle,
                        string.Format(Translations.AccessPointAlreadyExistsText, name),
                        Translations.Ok);
                    return;
                }

                // This call must come before ToDTO. It sets the name, the type and an empty device
                // list, all of which ToDTO reads.
                this.addAccessPointWizard.SetupAccessPointData(name, type);

                var success = true;
                // The inner catch absorbs any creation failure, ForbiddenException included, and
                // turns it into the wizard's failure route. The outer handlers below only see
                // errors from validation or navigation.
                try
                {
                    var accessPoint = this.addAccessPointWizard.AccessPointData.ToDTO();
                    var createdAccessPoint = await this.AccessPointClient.CreateAndConfigureAccessPointAsync(accessPoint);
                    // The new id is kept in the wizard data because the next step passes it to the
                    // device and detail pages.
                    this.addAccessPointWizard.AccessPointData.Id = createdAccessPoint.Id;
                }
                catch (Exception)
                {
                    success = false;
                }

                // The wizard picks the target: the failed page, or the device-assignment step when
                // creation succeeded.
                var navigationResult = this.addAccessPointWizard.CreatedAccessPoint(success);
                await this.NavigationService.NavigateAsync(navigationResult);
                this.IsBusy = false;
            }
            catch (ForbiddenException)
            {
                this.IsBusy = false;
                await this.NavigationService.NavigateAsync("UserLoggedOutPage");
            }
            catch (Exception e)
            {
                this.IsBusy = false;
                await this.userInteractionService.DisplayErrorAsync(
                    Translations.DataAccessErrorTitle,
                    Translations.DataAccessErrorMessage,
                    e);
            }
        }

        private async Task BackAsync()
        {
            // Passing false means no retry. The wizard drops its data and opens the dashboard's
            // access point overview tab.
            var navigationParameters = this.addAccessPointWizard.CancelAddAccessPoint(false);
            await this.NavigationService.NavigateAsync(navigationParameters);
        }

        private async Task SelectIconAsync()
        {
            // The current type goes to the icon page. The type chosen there comes back through
            // OnNavigatedTo.
            var navigationParameters = this.addAccessPointWizard.BeforeAssignAccessPointType(this.AccessPointType);
            await this.NavigationService.NavigateAsync(navigationParameters);
        }
    }
}
