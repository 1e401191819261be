/*
 * Wraps a single access point overview DTO as a bindable list item, with a flag that marks
 * placeholder entries. Equality covers both the DTO and that flag, and the page view model relies
 * on it to detect whether a reloaded list differs from the one shown.
 */
using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.AccessPointOverview
{
    public class AccessPointOverviewViewModel : BindableBase
    {
        private AccessPointOverviewDTO accessPointOverviewDTO;

        public AccessPointOverviewDTO AccessPoint
        {
            get => accessPointOverviewDTO;
            set => SetProperty(ref accessPointOverviewDTO, value);
        }

        public bool IsDummy { get; set; }

        public AccessPointOverviewViewModel(AccessPointOverviewDTO accessPointOverviewDTO, bool isDummy = false)
        {
            AccessPoint = accessPointOverviewDTO ?? throw new ArgumentNullException(nameof(accessPointOverviewDTO));
            IsDummy = isDummy;
        }

        /// <summary>
        /// Two items are equal when their DTOs are equal by the default comparer and their IsDummy
        /// flags match, so a placeholder never equals a real item.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AccessPointOverviewViewModel model &&
                   EqualityComparer<AccessPointOverviewDTO>.Default.Equals(AccessPoint, model.AccessPoint) &&
                   IsDummy == model.IsDummy;
        }
    }
}
