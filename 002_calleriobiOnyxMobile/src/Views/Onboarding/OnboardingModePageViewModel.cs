/*
 * Drives the onboarding-mode screen: on arrival it reads navigation flags, picks the guide text
 * from the selected device's onboarding type, connects to that device with retries, and then
 * routes onward. The connect loop allows up to 30 passes; for Chubbi and Dori types a failure
 * leads to a disconnect and a rescan by serial number, which may replace the wizard's selected
 * device. A CancellationTokenSource made per visit is cancelled by the back path and disposed on
 * leaving, and forward navigation happens only while it is live and uncancelled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;

using Microsoft.Extensions.Logging;

using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding;

public class OnboardingModePageViewModel : PageViewModel
{
    private readonly IOnboardingWizard onboardingWizard;
    private readonly ILogger<OnboardingModePageViewModel> logger;

    private readonly IUserInteractionService userInteractionService;
    private readonly IDeviceOnboardingCommandService onboardingCommandService;
    private readonly IAppStateService appStateService;
    private readonly IDeviceScanService deviceScanService;

    /// <summary>
    /// Created on each arrival, cancelled by OnBackAsync, and disposed and nulled in
    /// OnNavigatedFrom; its state decides whether HandleOnNavigatedToAsync navigates forward once
    /// connecting finishes.
    /// </summary>
    private CancellationTokenSource cts;

    private callerio.biOnyx.Shared.Device.OnboardingDeviceType currentDeviceType;

    public callerio.biOnyx.Shared.Device.OnboardingDeviceType CurrentDeviceType
    {
        get => this.currentDeviceType;
        set => this.SetProperty(ref currentDeviceType, value);
    }

    /// <summary>
    /// Complementary to ShowOnlySpinner: both read Migrate on each get, so exactly one is true. No
    /// change notification is raised here when Migrate changes.
    /// </summary>
    public bool ShowSpinnerAndText
    {
        get
        {
            return appStateService.Migrate == false;
        }
    }

    public bool ShowOnlySpinner
    {
        get
        {
            return appStateService.Migrate;
        }
    }

    public ICommand BackCommand { get; set; }

    /// <summary>
    /// Starts with the generic guide text; HandleOnNavigatedToAsync switches it to DisconnectXline
    /// for the Kala, Dori, Chubbi and Mini onboarding types.
    /// </summary>
    private string connectInfoText = Translations.OnboardingModeGuide;

    public OnboardingModePageViewModel(IOnboardingWizard onboardingWizard, IBaseServices baseServices, IDeviceOnboardingCommandService onboardingCommandService, IUserInteractionService userInteractionService, IAppStateService appStateService, IDeviceScanService deviceScanService, ILogger<OnboardingModePageViewModel> logger)
        : base(baseServices)
    {
        this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
        this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        this.onboardingCommandService = onboardingCommandService ?? throw new ArgumentNullException(nameof(onboardingCommandService));
        this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        this.deviceScanService = deviceScanService ?? throw new ArgumentNullException(nameof(deviceScanService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        BackCommand = this.CreateCommand(OnBackAsync);
    }

    public string ConnectInfoText
    {
        get
        {
            return this.connectInfoText;
        }
        set
        {
            SetProperty(ref connectInfoText, value);
        }
    }

    /// <summary>
    /// Set from the UpdateRequired navigation parameter and not reset when that parameter is
    /// absent; when true, NavigateToNextPageAsync goes to UpdateRequiredPage before any other
    /// route.
    /// </summary>
    private bool isUpdateRequired = false;

    /// <summary>
    /// Because this is async void, exceptions from HandleOnNavigatedToAsync, such as the no-device
    /// InvalidOperationException, are not returned to the caller.
    /// </summary>
    public override async void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);
        await HandleOnNavigatedToAsync(parameters)
                .ConfigureAwait(true);
    }

    public override void OnNavigatedFrom(INavigationParameters parameters)
    {
        base.OnNavigatedFrom(parameters);

        // HandleOnNavigatedToAsync checks for null before its final read, because leaving the page
        // can happen while connecting is still being awaited.
        this.cts?.Dispose();

        this.cts = null;
    }

    internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
    {
        // A fresh source per visit, so a cancel from an earlier back press does not block this
        // visit's forward navigation.
        this.cts = new CancellationTokenSource();
        IsBusy = true;

        if (parameters != null)
        {
            if (parameters.TryGetValue<bool>("UpdateRequired", out bool value))
            {
                // handle update required when user pressed back
                this.isUpdateRequired = value;
            }

            // OnBackAsync cancels cts and navigates to device search, yet execution continues
            // below; the cancelled token then stops the forward navigation at the end.
            if (parameters.TryGetValue<bool>("IsGoingBackBool", out bool isGoingBack) && isGoingBack)
            {
                // if user pressed back
                await OnBackAsync().ConfigureAwait(true);
            }
        }

        var device = this.onboardingWizard.StateService.SelectedDevice;
        if (device != null)
        {
            // check onboarding mode
            this.CurrentDeviceType = device.OnboardingType;
            switch (this.CurrentDeviceType)
            {
                case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Kala:
                case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Dori:
                case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Chubbi:
                case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Mini:
                    ConnectInfoText = Translations.DisconnectXline;
                    break;
                default:
                    ConnectInfoText = Translations.OnboardingModeGuide;
                    break;
            }

            // Nio devices pass 10000 to DeactivateBusyDelayed, all other device types 5000.
            if (device.DeviceType == callerio.biOnyx.Shared.Device.DeviceTypeEnum.Nio)
            {
                DeactivateBusyDelayed(10000);
            }
            else
            {
                // use standard timeout
                DeactivateBusyDelayed(5000);
            }

            await ConnectDeviceAsync().ConfigureAwait(true);

        }
        else
        {
            throw new InvalidOperationException("No device selected in onboardingWizard stateService");
        }

        // Example: a connection failure runs OnBackAsync, which cancels cts, so this check skips
        // NavigateToNextPageAsync; leaving the page nulls cts and also skips it.
        if (this.cts != null && this.cts.IsCancellationRequested == false)
        {
            await NavigateToNextPageAsync(parameters)
                    .ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Routes in priority order: update required, then the direct onboarding-mode path when
    /// SkipConnectedDeviceView allows it, then whatever page the wizard's OnboardingModeAsync
    /// returns.
    /// </summary>
    private async Task NavigateToNextPageAsync(INavigationParameters parameters)
    {
        if (isUpdateRequired)
        {
            await NavigationService.NavigateAsync("UpdateRequiredPage", parameters)
                                   .ConfigureAwait(true);
        }
        else if (SkipConnectedDeviceView())
        {
            await OnGoToNetworkConnectivityViewsNextAsync()
                    .ConfigureAwait(true);
        }
        else
        {
            var navigationResult = await this.onboardingWizard.OnboardingModeAsync()
                                             .ConfigureAwait(true);

            await NavigationService.NavigateAsync(navigationResult)
                    .ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Catches every failure from the retry loop, including NoBleConnectException after 30 passes,
    /// shows the data-access error and goes back to device search instead of throwing.
    /// </summary>
    private async Task ConnectDeviceAsync()
    {
        try
        {
            await ConnectAndScanDeviceAsync()
                .ConfigureAwait(true);
        }
        catch (Exception e)
        {
            this.logger.LogError(e, "Unable to connect device!");

            await this.userInteractionService
                      .DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage)
                      .ConfigureAwait(true);

            await OnBackAsync()
                .ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Each pass makes a new 10-second token used only by the connect call. A successful connect
    /// breaks before tryCounter++, so the count stays below 30 and the final check does not throw.
    /// </summary>
    private async Task ConnectAndScanDeviceAsync()
    {
        int tryCounter = 0;
        bool connected = true;

        while (tryCounter < 30)
        {
            // Re-read on every pass because ScanForOneDeviceAsync may have replaced the selected
            // device with a freshly scanned instance.
            var device = this.onboardingWizard.StateService.SelectedDevice;

            using (var cancelToken = new CancellationTokenSource(TimeSpan.FromMilliseconds(10000)))
            {
                if (connected)
                {
                    try
                    {
                        await device.ConnectForOnboardingAsync(cancelToken.Token)
                                    .ConfigureAwait(true);
                        break;
                    }
                    catch (Exception)
                    {
                        connected = false;
                    }
                }

                if (!connected)
                {
                    var type = this.onboardingWizard.StateService.SelectedDevice.OnboardingType;
                    /* ONB-2258: wait for connection interval update */
                    switch (type)
                    {
                        // Chubbi and Dori: disconnect, then rescan; if nothing is found, connected
                        // stays false, so the next pass skips connecting and scans again, still
                        // using up one of the 30 passes.
                        case Shared.Device.OnboardingDeviceType.Chubbi:
                        case Shared.Device.OnboardingDeviceType.Dori:
                            await this.onboardingWizard.StateService.SelectedDevice.DisconnectAsync()
                                      .ConfigureAwait(true);
                            connected = await ScanForOneDeviceAsync(device)
                                              .ConfigureAwait(true);

                            break;

                        // Other types just retry the connect on the next pass. Example: a device
                        // that always fails gets 30 connect attempts of up to 10 seconds each,
                        // then the exception below.
                        default:
                            /* no additional scan needed for other devices */
                            connected = true;
                            break;
                    }
                }

                tryCounter++;
            }
        }

        if (tryCounter >= 30)
        {
            throw new NoBleConnectException("Cannot connect to controller via BLE");
        }
    }

    /// <summary>
    /// Up to three scans by serial number, each after a 3-second wait. A hit stores the first
    /// result as the selected device; only a Gina device ends the loop early, so otherwise later
    /// passes may replace it again.
    /// </summary>
    private async Task<bool> ScanForOneDeviceAsync(IDeviceConnection device)
    {
        bool found = false;
        int tryCounter = 0;

        while (tryCounter < 3)
        {
            try
            {
                await Task.Delay(3000)
                          .ConfigureAwait(true);

                var scanResult = await this.deviceScanService.ScanForOneDeviceAsync(device.SerialNumber, default, default, default, default)
                                                             .ConfigureAwait(true);

                if (scanResult != null && scanResult.Any())
                {
                    found = true;

                    var newdevice = scanResult.First();
                    this.onboardingWizard.StateService.SelectedDevice = newdevice;

                    if (newdevice.DeviceType == Shared.Device.DeviceTypeEnum.Gina)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Cannot find device {0}", device.SerialNumber);
                // A pass that throws clears found even after an earlier success, so the result is
                // false unless a pass after the last exception finds the device.
                found = false;
            }

            tryCounter++;
        }

        return found;
    }

    /// <summary>
    /// Cancelling first stops HandleOnNavigatedToAsync from navigating forward; a failed disconnect
    /// is only logged, so the user still returns to device search, flagged with IsGoingBackBool.
    /// </summary>
    private async Task OnBackAsync()
    {
        this.cts?.Cancel();

        try
        {
            await this.onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
        }
        catch (Exception e)
        {
            this.logger.LogError(e, "Disconnect device failed!");
        }

        var navigationResult = this.onboardingWizard.Device.SearchDevices(null);
        navigationResult.Parameters.Add("IsGoingBackBool", true);

        await NavigationService.NavigateAsync(navigationResult)
                .ConfigureAwait(true);
    }

    /// <summary>
    /// Only the four types that show DisconnectXline can skip, and only when a device is selected
    /// and is not an inverse combi onboarding; every other type returns false.
    /// </summary>
    private bool SkipConnectedDeviceView()
    {
        switch (this.CurrentDeviceType)
        {
            case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Kala:
            case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Dori:
            case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Chubbi:
            case callerio.biOnyx.Shared.Device.OnboardingDeviceType.Mini:
                return this.onboardingWizard.StateService.SelectedDevice != null &&
                       this.onboardingWizard.StateService.SelectedDevice.IsInverseCombiOnboarding == false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Sends the app state's onboarding mode to the selected device, then navigates to the wizard's
    /// connect-device page. A ForbiddenException leads to UserLoggedOutPage; any other error is
    /// logged and shown while the page stays. The finally block clears IsBusy in every case.
    /// </summary>
    private async Task OnGoToNetworkConnectivityViewsNextAsync()
    {
        IsBusy = true;

        try
        {
            await this.onboardingCommandService.SetOnboardingModeAsync(this.onboardingWizard.StateService.SelectedDevice, this.appStateService.OnboardingMode)
                                               .ConfigureAwait(true);

            var navigationResult = this.onboardingWizard.Device.ConnectDevice();
            await NavigationService.NavigateAsync(navigationResult)
                                   .ConfigureAwait(true);
        }
        catch (ForbiddenException)
        {
            await NavigationService.NavigateAsync("UserLoggedOutPage", parameters: null)
                                   .ConfigureAwait(true);

            return;
        }
        catch (Exception e)
        {
            this.logger.LogError(e, "Unable to connect or send command to selected device!");

            await this.userInteractionService
                      .DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage)
                      .ConfigureAwait(true);

            return;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
