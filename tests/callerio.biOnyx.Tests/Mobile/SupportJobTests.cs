/*
 * Checks notification and settings views against the shared started app. Support and invitation
 * cards built from the page's template selector bind to the page's select command and keep a
 * single image button. An access notification without its trigger property still gets a view
 * model, with no subtype. The settings add-device card stays enabled on both sides of the
 * fingerprint device limit while its command changes.
 */
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Views.NotificationCenter;
using callerio.biOnyx.Mobile.Views.Settings;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Tests.Start;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class SupportJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public SupportJobTests(StartedApp app) => this.app = app;

        /// <summary>A support or invitation notification's card is tapped into the page's select command and keeps its delete button.</summary>
        [Theory]
        [InlineData(NotificationCategoryEnum.Support)]
        [InlineData(NotificationCategoryEnum.Invitation)]
        public void SupportAndInvitationCardsTapIntoTheSelectCommand(NotificationCategoryEnum category)
        {
            var (card, viewModel) = app.OnMainThread(() =>
            {
                var page = new NotificationCenterPage();
                // Autowiring makes the page's BindingContext the NotificationCenterPageViewModel
                // that the card's command is compared with.
                ViewModelLocator.SetAutowireViewModel(page, true);
                // Empty properties are enough here; only the category differs between the two
                // theory cases.
                var item = new NotificationViewModel(new NotificationOverviewDTO { Category = category, Properties = new Dictionary<string, string>() });
                // The selector is asked for the item's template and the content is created by
                // hand, as a list would for each item.
                var view = ((DataTemplateSelector)page.ItemTemplate).SelectTemplate(item, page).CreateContent() as View;
                view.BindingContext = item;
                // Setting the parent places the card in the page's tree, so the card can reach the
                // page's view model for its command.
                view.Parent = page;
                return (view, (NotificationCenterPageViewModel)page.BindingContext);
            });
            var clickCard = Assert.IsType<ClickCard>(card);
            Assert.Same(viewModel.SelectNotificationCommand, clickCard.Command);
            // Exactly one ImageButton is expected among the card's direct children.
            Assert.Single(((Layout<View>)clickCard.Content).Children.OfType<ImageButton>());
        }

        /// <summary>An access notification without its trigger still makes an entry, with no icon.</summary>
        [Fact]
        public void AccessNotificationWithoutItsTriggerIsListedWithoutAnIcon()
        {
            // Only a title is given, with no trigger entry among the properties.
            var item = new NotificationViewModel(new NotificationOverviewDTO { Category = NotificationCategoryEnum.AccessNotification, Properties = new Dictionary<string, string> { { "title", "Front door" } } });

            Assert.Equal(NotificationSubType.None, item.NotificationType);
        }

        /// <summary>The settings page's add-device card stays tappable below the fingerprint device limit and at it, where it gets the limit command.</summary>
        [Fact]
        public void AddDeviceCardFollowsTheDeviceLimit()
        {
            var (belowEnabled, belowCommand, atEnabled, atCommand) = app.OnMainThread(() =>
            {
                var settings = ContainerLocator.Container.Resolve<SettingsPageViewModel>();
                // The limit is one: the empty list is below it, and the list with one fingerprint
                // device reaches it.
                settings.SystemLimits = new SystemLimitsDto { MaxFingerprintDeviceCount = 1 };
                settings.AllDevices = new List<DeviceOverviewDTO>();
                // The below-limit state is captured before AllDevices is replaced, because the
                // same AddDeviceItem is read again afterwards.
                var below = (settings.AddDeviceItem.IsEnabled, settings.AddDeviceItem.Command);
                settings.AllDevices = new List<DeviceOverviewDTO> { new DeviceOverviewDTO { DeviceType = DeviceTypeEnum.XLineFingerPrint } };
                return (below.IsEnabled, below.Command, settings.AddDeviceItem.IsEnabled, settings.AddDeviceItem.Command);
            });
            Assert.True(belowEnabled);
            Assert.True(atEnabled);
            // Both states stay enabled, so only the different command tells them apart.
            Assert.NotSame(belowCommand, atCommand);
        }
    }
}
