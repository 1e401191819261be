/*
 * Edits an existing relay function during relay setup, delegating the editable fields to a shared
 * EditRelayFunctionViewModel that is initialized from the navigation parameters. Navigation must
 * supply the function's current access points, which are kept in a field and later sent back with
 * the update. The Done command is enabled only while the name passes DisplayNameValidator. It then
 * checks the name with the function service, saves the function, refreshes the device rules
 * document, and navigates back with the edited relay function and a duration-changed flag.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class EditRelayFunctionPageViewModel : Common.PageViewModels.PageViewModel
    {
        private readonly Core.Services.Common.IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        /// <summary>
        /// Stays null until OnNavigatedTo runs, and is sent unchanged with the update.
        /// </summary>
        private ObservableCollection<AccessPointOverviewDTO> currentRelayFunctionAccessPoints;
        private readonly Core.Services.Common.IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceClientProvider;
        private readonly IUserInteractionService userInteractionService;

        public EditRelayFunctionViewModel EditRelayFunctionViewModel { get; set; }

        public ICommand DoneCommand { get; }

        public IFunctionServiceClient FunctionServiceClient => this.functionClientProvider.ServiceClient;

        private IFunctionServiceClient FunctionClient => this.functionClientProvider.ServiceClient;

        private IDeviceRulesServiceClient DeviceRulesServiceClient => this.deviceRulesServiceClientProvider.ServiceClient;

        public EditRelayFunctionPageViewModel(
            IBaseServices baseServices,
            Core.Services.Common.IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            Core.Services.Common.IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceClientProvider,
            EditRelayFunctionViewModel editRelayFunctionViewModel,
            IUserInteractionService userInteractionService)
            : base(baseServices)
        {
            this.EditRelayFunctionViewModel = editRelayFunctionViewModel;
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceRulesServiceClientProvider = deviceRulesServiceClientProvider ?? throw new ArgumentNullException(nameof(deviceRulesServiceClientProvider));

            // ObservesProperty makes Prism re-query CanSave whenever the Name property change is
            // raised, so the button tracks the name as it is typed.
            DoneCommand = this.CreateCommand(DoneAsync, CanSave).ObservesProperty(() => EditRelayFunctionViewModel.Name);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Runs before the access point check, so the editor is initialized even when the
            // required key is missing and the method then throws.
            this.EditRelayFunctionViewModel.CustomInitialize(parameters);

            // A caller that omits this key makes navigation fail with an ArgumentException instead
            // of leaving the field null.
            if (!parameters.TryGetValue("CurrentRelayFunctionAccessPoints", out currentRelayFunctionAccessPoints))
            {
                throw new ArgumentException("CurrentRelayFunctionAccessPoints not set");
            }
        }

        private bool CanSave()
        {
            // Checks only the name's format locally; whether the name is already taken is checked
            // against the service in DoneAsync.
            return DisplayNameValidator.IsValid(this.EditRelayFunctionViewModel.Name);
        }

        private async Task DoneAsync()
        {
            // ConfigureAwait(true) keeps each continuation on the captured context, so the view
            // model properties and navigation below are set from it.
            bool isNamevalidated = await FunctionHelper
                .ValidateFunctionNameAsync(
                    FunctionServiceClient,
                    this.EditRelayFunctionViewModel.OriginalName,
                    this.EditRelayFunctionViewModel.Name,
                    this.EditRelayFunctionViewModel.SelectedFunctionType.Type)
                .ConfigureAwait(true);

            // A rejected name only raises the flag for the view and returns before IsBusy is set
            // or anything is saved.
            if (!isNamevalidated)
            {
                this.EditRelayFunctionViewModel.FunctionNameExistsAlready = true;
                return;
            }

            try
            {
                this.IsBusy = true;
                // A missing Operation defaults to RelayOperationEnum.Output.
                var function = new FunctionOverviewAccessPointDTO(
                    new FunctionOverviewDTO
                    {
                        Id = this.EditRelayFunctionViewModel.RelayFunction.FunctionId,
                        Duration = this.EditRelayFunctionViewModel.RelayFunction.Duration,
                        Name = this.EditRelayFunctionViewModel.RelayFunction.Name,
                        RelayId = this.EditRelayFunctionViewModel.RelayFunction.Relay.Id,
                        Operation = this.EditRelayFunctionViewModel.RelayFunction.Operation is null
                            ? Shared.Models.DTO.Relay.RelayOperationEnum.Output
                            : this.EditRelayFunctionViewModel.RelayFunction.Operation.RelayOperation,
                        Type = this.EditRelayFunctionViewModel.RelayFunction.FunctionType.Type,
                    },
                    currentRelayFunctionAccessPoints);

                // The cached details are dropped before the update call, so they are discarded
                // even if the update then fails.
                FunctionClient.InvalidateFunctionDetailsCache(new[] { this.EditRelayFunctionViewModel.RelayFunction.FunctionId });

                await FunctionClient.UpdateFunctionAsync(function, this.EditRelayFunctionViewModel.RelayFunction.Relay.ActorDeviceId).ConfigureAwait(true);
                // Runs only after the function update has completed; an exception from either call
                // skips navigation and goes to the catch blocks.
                await this.DeviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);

                // The previous page receives the edited relay function and whether its duration
                // changed.
                var navParams = new NavigationParameters()
                {
                    { "ChosenRelayForEdit", this.EditRelayFunctionViewModel.RelayFunction },
                    { "RelayDurationChangedBool", this.EditRelayFunctionViewModel.DurationChanged },
                };

                await this.NavigationService.GoBackAsync(navParams).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                // This catch must stay before the general Exception catch, or a forbidden response
                // would be shown as a connection error instead of leading to the logged-out page.
                await this.NavigationService.NavigateAsync("UserLoggedOutPage", null).ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
                return;
            }
            finally
            {
                // Clears the busy state after success, logout navigation or error handling alike.
                this.IsBusy = false;
            }
        }
    }
}
