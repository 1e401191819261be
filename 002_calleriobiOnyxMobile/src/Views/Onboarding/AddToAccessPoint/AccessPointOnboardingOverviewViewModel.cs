/*
 * Wraps an access point overview DTO for binding during onboarding. It flags a DTO with Id 0 as a
 * suggestion. Equality and hashing both come from the wrapped DTO alone, so two wrappers around
 * equal DTOs compare equal.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Prism.Mvvm;
using System;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AddToAccessPoint
{
    public class AccessPointOnboardingOverviewViewModel : BindableBase
    {
        private AccessPointOverviewDTO accessPointOverviewDTO;

        public AccessPointOverviewDTO AccessPoint
        {
            get { return accessPointOverviewDTO; }
            set { SetProperty(ref accessPointOverviewDTO, value); }
        }

        /// <summary>
        /// True only when the wrapped DTO's Id is exactly 0. It reads through AccessPoint without a
        /// null check, so it throws if the DTO is null.
        /// </summary>
        public bool IsSuggestion => AccessPoint.Id == 0;

        public AccessPointOnboardingOverviewViewModel(AccessPointOverviewDTO accessPointOverviewDTO)
        {
            AccessPoint = accessPointOverviewDTO;
        }

        public override bool Equals(object obj)
        {
            return obj is AccessPointOnboardingOverviewViewModel model &&
                   System.Collections.Generic.EqualityComparer<AccessPointOverviewDTO>.Default.Equals(AccessPoint, model.AccessPoint);
        }

        public override int GetHashCode()
        {
            // The hash uses only the DTO, matching Equals, so wrappers behave consistently as set
            // or dictionary keys.
            return HashCode.Combine(AccessPoint);
        }
    }
}
