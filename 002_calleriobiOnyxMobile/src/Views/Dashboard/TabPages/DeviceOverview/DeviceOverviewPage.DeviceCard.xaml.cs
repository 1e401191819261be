/*
 * Builds in code the clickable card that shows one device in the device overview list: a ClickCard
 * wraps a ListCardContent whose header, image, busy state and navigation icon bind to the device
 * item the card inherits as its binding context. Under the header, a single-cell grid holds a
 * restore-backup chip and a horizontal row of status chips. The restore chip binds the page-level
 * IsBackupNeeded flag, reached through the element named "Instance", and the row binds the same
 * flag through BooleanInverterConverter. Converters are fetched with GetStaticResource, which
 * searches page resources before application resources and throws when neither holds the key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Chips;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Converters.Multi;
using callerio.biOnyx.Mobile.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview;
public partial class DeviceOverviewPage : BasePage
{
    private View CreateDeviceCard()
    {
        // Looks up the element registered as "Instance" in this page's name scope; the bindings
        // that use it as their source read its BindingContext rather than the card's device item.
        var instance = FindByName("Instance");

        var card = new ClickCard();
        // The path resolves against the inherited item context, so each card runs its own item's
        // EditDeviceCommand.
        card.SetBinding(ClickCard.CommandProperty, "EditDeviceCommand");

        var cardContent = new ListCardContent
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 1
        };
        cardContent.SetBinding(ListCardContent.HeaderProperty, "DeviceOverview.Name");
        cardContent.SetBinding(ListCardContent.ImageSourceProperty, "DeviceImage");
        // Every chip below repeats this IsDummy binding, so a dummy item shows the busy state
        // across the whole card.
        cardContent.SetBinding(ListCardContent.IsBusyProperty, "IsDummy");
        cardContent.SetBinding(ListCardContent.NavigationImageSourceProperty, "DetailsIcon");

        // The grid defines no rows or columns, so both children share one cell and overlap; their
        // visibility bindings decide which one shows.
        var grid = new Grid();

        // Chips are created disabled so they do not handle input themselves.
        var restoreBackupKeyChip = new RestoreBackupKeyChip { IsEnabled = false };
        restoreBackupKeyChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        restoreBackupKeyChip.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBackupNeeded", source: instance));
        grid.Children.Add(restoreBackupKeyChip);

        var chipsLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 8d
        };
        // Binds the same flag as the restore chip but passes it through BooleanInverterConverter.
        chipsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(
            "BindingContext.IsBackupNeeded",
            converter: (IValueConverter)GetStaticResource("BooleanInverterConverter"),
            source: instance));

        var resetRequiredChip = new DeviceResetRequiredChip { IsEnabled = false };
        resetRequiredChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        // Visibility comes from SystemStatus alone; the converter maps the status value to a
        // boolean.
        resetRequiredChip.SetBinding(VisualElement.IsVisibleProperty, new Binding(
            "DeviceOverview.SystemStatus",
            converter: (IValueConverter)GetStaticResource("ResetRequiredSystemStatusToBooleanConverter")));
        chipsLayout.Children.Add(resetRequiredChip);

        var updateRequiredChip = new DeviceUpdateRequiredChip { IsEnabled = false };
        updateRequiredChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        updateRequiredChip.SetBinding(VisualElement.IsVisibleProperty, new Binding(
            "DeviceOverview.SystemStatus",
            converter: (IValueConverter)GetStaticResource("UpdateRequiredSystemStatusToBooleanConverter")));
        chipsLayout.Children.Add(updateRequiredChip);

        var statusChip = new DeviceStatusChip { IsEnabled = false };
        // This chip takes the raw online and system status values with no visibility binding.
        statusChip.SetBinding(DeviceStatusChip.DeviceOnlineStatusProperty, "DeviceOverview.OnlineStatus");
        statusChip.SetBinding(DeviceStatusChip.DeviceSystemStatusProperty, "DeviceOverview.SystemStatus");
        statusChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        chipsLayout.Children.Add(statusChip);

        var notSynchronizedChip = new DeviceNotSynchronizedChip { IsEnabled = false };
        notSynchronizedChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        // The sync state lives on the tab header of the nearest ancestor whose BindingContext is a
        // DeviceOverviewPageViewModel, not on the item; it is paired with the device Id so the
        // converter gets both values for this device.
        notSynchronizedChip.SetBinding(DeviceNotSynchronizedChip.CurrentUiSynchronizationStateProperty, new MultiBinding
        {
            Converter = new SystemSynchronizationStateToUiSynchronizationStateConverter(),
            Bindings =
            {
                new Binding(
                    "TabHeaderViewModel.SystemSynchronizationState",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(DeviceOverviewPageViewModel))),
                new Binding("DeviceOverview.Id")
            }
        });
        chipsLayout.Children.Add(notSynchronizedChip);

        var alexaActionRequiredChip = new AlexaActionRequiredChip { IsEnabled = false };
        alexaActionRequiredChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        // Combines the item's IsAlexaActionRequiredVisible flag with the converted SystemStatus
        // through AllTrueMultiConverter.
        alexaActionRequiredChip.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = new AllTrueMultiConverter(),
            Bindings =
            {
                new Binding("IsAlexaActionRequiredVisible"),
                new Binding(
                    "DeviceOverview.SystemStatus",
                    converter: (IValueConverter)GetStaticResource("UpdatingSystemStatusToInvertedBooleanConverter"))
            }
        });
        chipsLayout.Children.Add(alexaActionRequiredChip);

        var configurationStateComponent = new DeviceConfigurationStateComponent
        {
            IsEnabled = false,
            VerticalOptions = LayoutOptions.Center
        };
        configurationStateComponent.SetBinding(DeviceConfigurationStateComponent.DeviceConfigurationStateProperty, "DeviceOverview.DeviceConfigurationState");
        configurationStateComponent.SetBinding(Chip.IsBusyProperty, "IsDummy");
        chipsLayout.Children.Add(configurationStateComponent);

        var noAccessPointAssignedChip = new NoAccessPointAssignedChip
        {
            IsEnabled = false,
            VerticalOptions = LayoutOptions.Center
        };
        noAccessPointAssignedChip.SetBinding(Chip.IsBusyProperty, "IsDummy");
        // Three conditions feed AllTrueMultiConverter: the inverted IsAccessPointAssigned flag,
        // the device type through IsNoControllerConverter, and the system status through
        // UpdatingSystemStatusToInvertedBooleanConverter.
        noAccessPointAssignedChip.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = new AllTrueMultiConverter(),
            Bindings =
            {
                new Binding(
                    "DeviceOverview.IsAccessPointAssigned",
                    converter: (IValueConverter)GetStaticResource("BooleanInverterConverter")),
                new Binding(
                    "DeviceOverview.DeviceType",
                    converter: (IValueConverter)GetStaticResource("IsNoControllerConverter")),
                new Binding(
                    "DeviceOverview.SystemStatus",
                    converter: (IValueConverter)GetStaticResource("UpdatingSystemStatusToInvertedBooleanConverter"))
            }
        });
        chipsLayout.Children.Add(noAccessPointAssignedChip);

        grid.Children.Add(chipsLayout);
        // Assembly runs inside out: the grid becomes the list content's body, which becomes the
        // card's content.
        cardContent.Content = grid;
        card.Content = cardContent;
        return card;
    }

    /// <summary>
    /// Performs the StaticResource lookup in code so the bindings above can use the same keyed
    /// converters as the XAML. Callers cast the result to IValueConverter, so a key that holds
    /// another type fails at that cast.
    /// </summary>
    private object GetStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Reuses the same out variable; reached only when the page's own dictionary is null or
        // lacks the key.
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        // Throwing here means a missing key stops card creation at once.
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
