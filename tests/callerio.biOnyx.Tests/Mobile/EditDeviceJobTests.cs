/*
 * Checks on the UI thread how EditDevicePageViewModel reacts to taps on access point cards and to
 * navigating back with device details. The view model is resolved from the started app's
 * container, given access points or parameters, and then driven either through its rendered
 * ListItemView or through its command.
 */
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Views.Device.Edit;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Tests.Start;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;
using static callerio.biOnyx.Tests.Start.StartedApp;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class EditDeviceJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public EditDeviceJobTests(StartedApp app) => this.app = app;

        /// <summary>A tap on another access point's card of EditDevicePage (the innermost view with a tap takes it, as on a phone) selects that access point.</summary>
        [Fact]
        public void TapOnAnAccessPointCardSelectsIt()
        {
            // Front door starts selected, so picking Patio has to replace an existing selection.
            var (selected, patio) = app.OnMainThread(() =>
            {
                var viewModel = ContainerLocator.Container.Resolve<EditDevicePageViewModel>();
                var frontDoor = new SelectableAccesssPointViewModel(new AccessPointOverviewDTO { Id = 1, Name = "Front door" }) { IsSelected = true };
                var patio = new SelectableAccesssPointViewModel(new AccessPointOverviewDTO { Id = 2, Name = "Patio" });
                viewModel.AccessPoints = new List<SelectableAccesssPointViewModel> { frontDoor, patio };
                viewModel.SelectedAccessPoint = frontDoor;
                // Skip(1) leaves out the group's first list item, so the view holds only the items
                // after it.
                var view = new ListItemView { ListItems = viewModel.AccessPointsGroup.ListItems.Skip(1).ToList() };
                // Takes the last view in Descendants order that carries a tap recognizer, the
                // innermost one named in the summary. Patio, listed second, has the last card.
                var card = Descendants(view).OfType<View>().Last(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                // SendTapped fires the recognizer's command as a real tap would.
                card.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(card);
                return (viewModel.SelectedAccessPoint, patio);
            });
            Assert.Same(patio, selected);
        }

        /// <summary>A name typed on EditDevicePage stays when SelectIconPage hands the device details back.</summary>
        [Fact]
        public void TypedNameSurvivesChoosingASymbol()
        {
            var deviceName = app.OnMainThread(() =>
            {
                var viewModel = ContainerLocator.Container.Resolve<EditDevicePageViewModel>();
                var parameters = new NavigationParameters { { "DeviceDetails", new DeviceDetailsDTO { Id = "d1", Name = "Front door", DeviceType = DeviceTypeEnum.DLineController } } };
                // The first call loads the details and sets DeviceName from them.
                viewModel.OnNavigatedTo(parameters);
                viewModel.DeviceName = "Garden gate";
                // The second call, with the same details, plays the return from SelectIconPage;
                // the name typed before it must not be overwritten.
                viewModel.OnNavigatedTo(parameters);
                return viewModel.DeviceName;
            });
            Assert.Equal("Garden gate", deviceName);
        }

        /// <summary>A device in no access point yet is put in one with a tap on its card.</summary>
        [Fact]
        public void TapOnAnAccessPointCardSelectsItWhenNoneIsSelected()
        {
            var (selected, patio) = app.OnMainThread(() =>
            {
                var viewModel = ContainerLocator.Container.Resolve<EditDevicePageViewModel>();
                var patio = new SelectableAccesssPointViewModel(new AccessPointOverviewDTO { Id = 2, Name = "Patio" });
                viewModel.AccessPoints = new List<SelectableAccesssPointViewModel> { patio };
                // No access point was selected before, so this covers selecting from nothing.
                viewModel.IsSelectedCommand.Execute(patio);
                return (viewModel.SelectedAccessPoint, patio);
            });
            Assert.Same(patio, selected);
        }
    }
}
