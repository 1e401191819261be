/*
 * Holds the editable name and type of an access point next to the DTO they were loaded from. It
 * tracks whether either one was edited and decides whether the edit may be saved.
 */
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Edit
{
    public class EditAccessPointViewModel : BindableBase, System.ComponentModel.IChangeTracking
    {
        private AccessPointOverviewDTO accessPoint;
        public AccessPointOverviewDTO AccessPoint
        {
            get => accessPoint;
            set => IsChanged = SetProperty(ref accessPoint, value);
        }

        private bool isChanged;
        public bool IsChanged { get => isChanged; set { SetProperty(ref isChanged, value); RaisePropertyChanged(nameof(IsValid)); } }

        private string name;
        /// <summary>
        /// The |= keeps IsChanged true once it is set. Only AcceptChanges or an AccessPoint
        /// assignment can clear it, even if the original name is typed back.
        /// </summary>
        public string Name { get => name; set => IsChanged |= SetProperty(ref name, value); }

        private AccessPointTypeEnum type;
        public AccessPointTypeEnum Type { get => type; set => IsChanged |= SetProperty(ref type, value); }
        /// <summary>
        /// This parses as (valid name &amp;&amp; differs from AccessPoint) ? IsChanged : false.
        /// With the baseline "Door", typing "Gate" enables saving; typing "Door" again disables it,
        /// although IsChanged stays true.
        /// </summary>
        public bool IsValid => DisplayNameValidator.IsValid(Name) && (AccessPoint?.Name != Name || AccessPoint?.AccessPointType != Type) ? IsChanged : false;

        public EditAccessPointViewModel()
        {
        }

        public EditAccessPointViewModel(AccessPointOverviewDTO accessPointOverview)
        {
            AccessPoint = accessPointOverview;
            Type = accessPointOverview.AccessPointType;
            Name = accessPointOverview.Name;
        }

        public void AcceptChanges() => IsChanged = false;
    }
}
