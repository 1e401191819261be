using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using callerio.biOnyx.Shared.Models.DTO.Device;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Details;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeviceDetailPage
{
    /// <summary>
    /// Every time the binding context changes to a non-null view model, this re-registers
    /// activation, so the command subscription and the Disappearing handler are added again for
    /// each new view model.
    /// </summary>
    public DeviceDetailPage()
    {
        InitializeComponent();

        this.WhenAnyValue(x => x.BindingContext)
            .WhereNotNull()
            .Cast<DeviceDetailPageViewModel>()
            .Subscribe(viewModel =>
            {
                BindingContext = viewModel;

                this.WhenActivated(disposables =>
                {
                    viewModel.SynchronizeDeviceCommand
                        .Subscribe(response => UpdateDeviceUiForSynchronizationResult(response))
                        .DisposeWith(disposables);

                    // This handler is never removed, so each activation adds another one and the
                    // call runs once per activation when the page disappears.
                    Disappearing += (sender, args) => viewModel.ReactivateDynamicDeviceModelSubscriptionAfterPageClosed();
                });
            });
    }

    private void UpdateDeviceUiForResetDueToInvalidForceIdResult()
    {
        synchronizeDeviceContainer.IsVisible = true;
        deviceUpdateRequiredContainer.IsVisible = true;
    }

    private void UpdateDeviceUiForSynchronizationResult(DeviceSynchronizationResult result)
    {
        // The page closes after any synchronization result; the result itself is not inspected.
        CloseModalPopup();
    }

    private void CloseModalPopup()
    {
        // The returned task is not awaited, so this method returns before the page is closed.
        OnBackPressedAsync();
    }
}
