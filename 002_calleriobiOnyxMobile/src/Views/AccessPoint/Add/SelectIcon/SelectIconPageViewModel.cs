/*
 * Lets the user pick an access point type and then hands the choice back through navigation.
 * Initialize fills the list with every type except VirtualAccessPoint and selects the first.
 * OnNavigatedTo then reads the device details, id, name, an optional preset type and a
 * back-navigation path, and relies on the list already being filled. On Done, if a back path was
 * given, it goes back carrying all four values. Otherwise it navigates to "../" carrying only the
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.SelectIcon
{
    public class SelectIconPageViewModel : PageViewModel, IInitialize
    {
        private SelectableAccessPointTypeViewModel selectedAccessPointType;
        private IList<SelectableAccessPointTypeViewModel> accessPointTypes;
        private string backnavigationPath;

        public SelectableAccessPointTypeViewModel SelectedAccessPointType
        {
            get => selectedAccessPointType;
            set => SetProperty(ref selectedAccessPointType, value);
        }

        public IList<SelectableAccessPointTypeViewModel> AccessPointTypes
        {
            get => accessPointTypes;
            set => SetProperty(ref accessPointTypes, value);
        }

        public DeviceDetailsDTO DeviceDetails { get; set; }
        public string? AccessPointName { get; set; }
        /// <summary>
        /// Stays 0 unless SelectedAccessPointId is passed. It is only sent back on Done and never
        /// used to pick an entry.
        /// </summary>
        public int IntialSelectedAccessPointId { get; private set; }
        public AccessPointTypeEnum AccessPointType { get; set; }
        public ICommand DoneCommand { get; }
        
        public SelectIconPageViewModel(IBaseServices baseServices, ILogger<SelectIconPageViewModel> logger)
            : base(baseServices)
        {
            // ObservesProperty re-evaluates CanDone each time SelectedAccessPointType raises a
            // change.
            DoneCommand = this.CreateCommand(
                    DoneAsync,
                    CanDone)
                .ObservesProperty(() => SelectedAccessPointType);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Every enum value except VirtualAccessPoint becomes an entry, in the order
            // Enum.GetValues returns them.
            var types = Enum.GetValues(typeof(AccessPointTypeEnum))
                .Cast<AccessPointTypeEnum>()
                .Except(new List<AccessPointTypeEnum>()
                {
                    AccessPointTypeEnum.VirtualAccessPoint
                })
                .ToList();
            
            AccessPointTypes = types.Select((AccessPointTypeEnum type) =>
            {
                return new SelectableAccessPointTypeViewModel(type);
            }).ToList();

            // Selecting the first entry enables Done at once. Indexing here needs at least one
            // type besides VirtualAccessPoint.
            SelectedAccessPointType = AccessPointTypes[0];
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.TryGetValue("DeviceDetails", out DeviceDetailsDTO details))
            {
                DeviceDetails = details;
            }

            if (parameters.TryGetValue("SelectedAccessPointId", out int id))
            {
                IntialSelectedAccessPointId = id;
            }

            if (parameters.TryGetValue("SelectedAccessPointName", out string name))
            {
                AccessPointName = name;
            }

            if (parameters.TryGetValue("SelectedType", out AccessPointTypeEnum selectedType))
            {
                // The passed type must be in the list, which excludes VirtualAccessPoint; First
                // throws when no entry matches.
                SelectedAccessPointType = AccessPointTypes.First((SelectableAccessPointTypeViewModel type) =>
                {
                    return type.AccessPointType == selectedType;
                });
            }

            // If the key is absent, backnavigationPath is left null, and Done then takes the "../"
            // branch.
            parameters.TryGetValue("BackNavigationPath", out backnavigationPath);
        }

        private bool CanDone()
        {
            return SelectedAccessPointType != null &&
                   SelectedAccessPointType.AccessPointType != AccessPointTypeEnum.VirtualAccessPoint;
        }

        private async Task DoneAsync()
        {
            // Only whether the path is set matters; its content is never used for the navigation.
            if (string.IsNullOrEmpty(backnavigationPath))
            {
               var result = AfterAssignAccessPointType(SelectedAccessPointType.AccessPointType);
                await NavigationService.NavigateAsync(result).ConfigureAwait(true);    
            }
            else
            {
                // Sends back everything received in OnNavigatedTo plus the current choice. Values
                // that never arrived go back as null or 0.
                var parameters =  new NavigationParameters
                {
                    { "DeviceDetails", DeviceDetails },
                    { "SelectedAccessPointName", AccessPointName },
                    { "SelectedType", SelectedAccessPointType.AccessPointType },
                    { "SelectedAccessPointId", IntialSelectedAccessPointId }
                };
                
                await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
            }
        }

        WizardNavigationResult AfterAssignAccessPointType(AccessPointTypeEnum type)
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("SelectedType", type);

            // The selected type is passed under the same SelectedType key that OnNavigatedTo
            // reads.
            return new WizardNavigationResult("../", navigationParameters);
        }
    }
}
