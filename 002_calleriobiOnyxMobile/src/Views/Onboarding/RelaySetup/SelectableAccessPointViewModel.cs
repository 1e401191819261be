/*
 * Wraps an access point with a selection flag for use in a selectable list. Two instances are
 * equal when both the selection and the access point compare equal.
 */
using System.Collections.Generic;

using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class SelectableAccessPointViewModel : SelectableViewModel
    {
        public AccessPointOverviewDTO AccessPoint { get; }

        public SelectableAccessPointViewModel(AccessPointOverviewDTO accessPoint)
        {
            this.AccessPoint = accessPoint;
        }

        public override bool Equals(object obj)
        {
            return obj is SelectableAccessPointViewModel model
                   && this.IsSelected == model.IsSelected
                   && EqualityComparer<AccessPointOverviewDTO>.Default.Equals(this.AccessPoint, model.AccessPoint);
        }

        /// <summary>
        /// Hashes the same two values Equals compares, so instances that are equal also get the
        /// same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1157164279;
            hashCode = (hashCode * -1521134295) + this.IsSelected.GetHashCode();
            hashCode = (hashCode * -1521134295) + EqualityComparer<AccessPointOverviewDTO>.Default.GetHashCode(this.AccessPoint);
            return hashCode;
        }
    }
}
