/*
 * Shows the functions of one device as an editable list and leads to a function's detail page. On
 * each arrival, OnNavigatedTo resolves the device id once from the "SelectedDeviceId" parameter.
 * It then asks the function service to detect and prepare new relay functions, fetches the
 * device's functions and wraps each one in an editable FunctionViewModel. The stored deviceId is
 * shared by loading, selection and back navigation, and the last two pass it on as
 * "SelectedDeviceId".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials.Interfaces;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Mobile.Controls.Functions;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction
{
    public class DeviceFunctionsPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private IList<FunctionViewModel>? deviceFunctions;
        private string? deviceId;

        private IFunctionServiceClient FunctionClient => functionClientProvider.ServiceClient;

        /// <summary>
        /// Derived from the item count, so a null list gives the same height as an empty one (count
        /// 0).
        /// </summary>
        public double FunctionsCollectionHeight => FunctionCollectionHeightCalculator.CalculateCollectionHeight(DeviceFunctions?.Count ?? 0);

        public ICommand SelectCommand { get; }
        public ICommand GoBackCommand { get; }

        public IList<FunctionViewModel>? DeviceFunctions
        {
            get => deviceFunctions;
            set
            {
                SetProperty(ref deviceFunctions, value);
                // The height is computed from DeviceFunctions, so it has to be re-announced
                // whenever the list is replaced, or bindings would keep the old height.
                RaisePropertyChanged("FunctionsCollectionHeight");
            }
        }

        public DeviceFunctionsPageViewModel(
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices, ILogger<DeviceFunctionsPageViewModel> logger) : base(baseServices)
        {
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            // Both commands are built once here; SelectCommand receives the tapped
            // FunctionViewModel as its parameter.
            SelectCommand = this.CreateCommand<FunctionViewModel>(GoToSelectedFunctionAsync);
            GoBackCommand = this.CreateCommand(GoBackAsync);
        }


        private async Task GoBackAsync()
        {
            // Hands the current device id back to the previous page under the same key this page
            // reads on arrival.
            var navParameters = new NavigationParameters
            {
                 {"SelectedDeviceId", deviceId }
            };
            await NavigationService.GoBackAsync(navParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The navigation service cannot await an async void method, so every failure is caught
        /// here: a ForbiddenException leads to the logged-out page, and anything else is shown as a
        /// connection error.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // The id is read only while none is stored. Later visits, such as returning from
                // the detail page, reuse it even if the parameters lack it.
                if (String.IsNullOrEmpty(deviceId))
                {
                    deviceId = RetrieveDeviceDetailsFromParameters(parameters);
                }

                await LoadFunctionsAsync(deviceId).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task LoadFunctionsAsync(string deviceId)
        {
            // Detection runs before the fetch so that functions it prepares are already part of
            // the list returned next.
            await FunctionClient.DetectAndPrepareNewRelayFunctionsAsync(deviceId, 3000).ConfigureAwait(true);
            var functions = await FunctionClient.GetFunctionsForDeviceAsync(deviceId).ConfigureAwait(true);
            // Assigning through the property replaces the whole list and also refreshes the
            // height.
            DeviceFunctions = functions.Select(f => new FunctionViewModel(f) { IsEditable = true }).ToList();
        }

        private string RetrieveDeviceDetailsFromParameters(INavigationParameters parameters)
        {
            string serialNumber = String.Empty;
            // When the key is missing, ExceptionHelper is called; any exception it raises ends in
            // OnNavigatedTo's general catch and is shown as a connection error.
            if (parameters.TryGetValue("SelectedDeviceId", out string deviceId))
            {
                serialNumber = deviceId;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedDeviceId");
            }

            return serialNumber;
        }

        private async Task GoToSelectedFunctionAsync(FunctionViewModel vm)
        {
            // Passes the underlying model vm.Function rather than the view model, together with
            // the current device id.
            var navParameters = new NavigationParameters
            {
                {"SelectedFunction", vm.Function},
                {"SelectedDeviceId", deviceId }
            };
            await NavigationService.NavigateAsync("DeviceFunctionDetailPage", navParameters).ConfigureAwait(true);
        }
    }
}
