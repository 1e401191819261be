/*
 * Owns the AddAccessPointData for one add-access-point flow and decides each step's navigation
 * target, returning WizardNavigationResult values that pages hand to navigation.
 * StartAddAccessPoint must run first, because SetupAccessPointData and the device step dereference
 * the data it creates. Finishing, or cancelling without retry, resets the data to null. Targets of
 * "../" go back one page, and the icon choice travels back under SelectedType.
 */
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using NavigationParameters = Prism.Navigation.NavigationParameters;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard
{
    public class AddAccessPointWizard : IAddAccessPointWizard
    {
        public AddAccessPointData AccessPointData { get; private set; }

        public WizardNavigationResult StartAddAccessPoint()
        {
            this.AccessPointData = new AddAccessPointData();
            return new WizardNavigationResult(PageNames.AddAccessPointPage, null);
        }

        public WizardNavigationResult FinishAddAccessPoint(int accessPointId)
        {
            var parameters = new NavigationParameters
            {
                { AccessPointDetailParameters.SelectedAccessPointId, accessPointId },
                { AccessPointDetailParameters.BackNavigationPath, "/" + PageNames.DashboardMainPage + "?selectedTab=" + PageNames.AccessPointOverviewPage },
            };

            // Resetting after the parameters are built is harmless, because they use the id
            // argument and not the wizard data.
            this.Reset();

            return new WizardNavigationResult(PageNames.AccessPointDetailPage, parameters);
        }

        public WizardNavigationResult CancelAddAccessPoint(bool retry)
        {
            // Without retry the flow ends and the data is discarded. With retry the data is kept
            // and navigation goes back one page so the user can try again.
            if (!retry)
            {
                this.Reset();
                return new WizardNavigationResult("/" + PageNames.DashboardMainPage + "?selectedTab=" + PageNames.AccessPointOverviewPage, null);
            }

            return new WizardNavigationResult("../", null);
        }

        public void SetupAccessPointData(string name, AccessPointTypeEnum type)
        {
            // A null name is rejected. The device list is reset to empty so ToDTO always has a
            // list to project.
            this.AccessPointData.Name = name ?? throw new System.ArgumentNullException(nameof(name));
            this.AccessPointData.Type = type;
            this.AccessPointData.SelectedIdentificationDevices = new List<DeviceOverviewShortDTO>();
        }

        public WizardNavigationResult BeforeAssignAccessPointType(AccessPointTypeEnum type)
        {
            var parameters = new NavigationParameters
            {
                { PageParameters.SelectedType, type }
            };

            return new WizardNavigationResult(PageNames.SelectIconPage, parameters);
        }

        public WizardNavigationResult AfterAssignAccessPointType(AccessPointTypeEnum type)
        {
            var parameters = new NavigationParameters
            {
                { PageParameters.SelectedType, type }
            };

            // Goes back to the previous page carrying the chosen type, which
            // AddAccessPointPageViewModel.OnNavigatedTo reads.
            return new WizardNavigationResult("../", parameters);
        }

        public WizardNavigationResult AssignedIdentificationDevices()
        {
            // Any earlier device selection is cleared before the device page opens.
            this.AccessPointData.SelectedIdentificationDevices = new List<DeviceOverviewShortDTO>();

            // The device flow uses these to go back to the new access point's detail page, whose
            // own back path leads to the dashboard overview tab.
            var backNavigationParameters = new NavigationParameters
            {
                { AccessPointDetailParameters.SelectedAccessPointId, this.AccessPointData.Id },
                { AccessPointDetailParameters.BackNavigationPath, "/" + PageNames.DashboardMainPage + "?selectedTab=" + PageNames.AccessPointOverviewPage },
            };

            // Opens the add-device page for identification media, naming the new access point with
            // no device preassigned. The success page is the next step and the detail page the way
            // back.
            var parameters = new NavigationParameters
            {
                { PageParameters.SelectedType, DeviceCategoryEnum.IdentMedium },
                { PageParameters.SelectedAccessPointName, this.AccessPointData.Name },
                { PageParameters.AssignedIdentificationDevice, null },
                { PageParameters.SelectedAccessPointId, this.AccessPointData.Id },
                { PageParameters.NextNavigationPath, PageNames.AddAccessPointSuccessPage },
                { PageParameters.BackNavigationPath, PageNames.AccessPointDetailPage },
                { PageParameters.BackNavigationParameters, backNavigationParameters }
            };

            return new WizardNavigationResult(PageNames.AddDevicePage, parameters);
        }

        public WizardNavigationResult CreatedAccessPoint(bool success)
        {
            // On failure the data is not reset, so the name and type stay available after the
            // failed page.
            if (!success)
            {
                return new WizardNavigationResult(PageNames.AddAccessPointFailedPage, null);
            }

            return this.AssignedIdentificationDevices();
        }

        private void Reset()
        {
            // Until StartAddAccessPoint runs again, any method here that reads AccessPointData
            // throws a NullReferenceException.
            this.AccessPointData = null;
        }
    }
}
