/*
 * Shows a waiting page for a device that is being reset, and lets the user retry or cancel. On
 * arrival, the page stores the device connection it was given. Retry asks the device service
 * whether that device's serial number is still locked; once it is no longer locked, the page goes
 * back and hands the connection along. Cancel goes back without any parameters.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.DeviceCurrentlyBeingReset;

public class DeviceCurrentlyBeingResetPageViewModel : PageViewModel
{
    private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

    private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;
    /// <summary>
    /// Holds its default until OnNavigatedTo finds the "IDeviceConnection" parameter, and Retry
    /// reads SerialNumber from it.
    /// </summary>
    private IDeviceConnection deviceConnection = default!;

    public DeviceCurrentlyBeingResetPageViewModel(IBaseServices baseServices,
        IServiceClientProvider<IDeviceServiceClient> deviceClientProvider) : base(baseServices)
    {
        this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));

        this.RetryCommand = this.CreateCommand(this.OnRetryAsync);
        this.CancelCommand = this.CreateCommand(this.OnCancelAsync);
    }

    public override void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);

        // If the parameter is absent, the previously stored connection is kept.
        if (parameters.TryGetValue("IDeviceConnection", out IDeviceConnection deviceConnection))
        {
            this.deviceConnection = deviceConnection;
        }
    }


    public ICommand CancelCommand { get; }
    private async Task OnCancelAsync()
    {
        _ = await this.NavigateBackAsync();
    }


    public ICommand RetryCommand { get; }
    private async Task OnRetryAsync()
    {
        this.IsBusy = true;
        // The finally block clears IsBusy even when the service call throws.
        try
        {
            // While the device is still locked, nothing happens and the user stays here to retry.
            if (!(await this.DeviceClient.GetLockedDeviceAsync(this.deviceConnection.SerialNumber)).IsLocked)
            {
                NavigationParameters navigationParameters = new()
                {
                    { "IDeviceConnection", this.deviceConnection },
                };

                // Sends the connection back under the same key, so the previous page receives it.
                _ = await this.NavigateBackAsync(navigationParameters);
            }
        }
        finally
        {
            this.IsBusy = false;
        }
    }


    /// <summary>
    /// A null argument goes back with no parameters, which is what Cancel does.
    /// </summary>
    private async Task<INavigationResult> NavigateBackAsync(INavigationParameters? navigationParameters = null)
    {
        return await this.NavigationService.GoBackAsync(navigationParameters);
    }
}
