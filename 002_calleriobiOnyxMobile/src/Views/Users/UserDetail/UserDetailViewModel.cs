/*
 * Wraps a user-details DTO for binding and exposes its user and an enrollment count for each
 * access-property type.
 */
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Views.Users.UserDetail {

    public class UserDetailViewModel {

        public UserDetailsDTO UserDetails { get; set; }
        /// <summary>
        /// This has no null guard, so UserDetails must be set before it is read.
        /// </summary>
        public UserDTO User => UserDetails.User;

        /// <summary>
        /// Only the first entry of the matching type counts: entries with counts 2 and 3 give 2. A
        /// missing details object, list or entry gives 0, so the value is never null.
        /// </summary>
        public int? FingerAccessPropertyCount => UserDetails?.AccessProperties?.FirstOrDefault(ac => ac.Type == AccessPropertyTypeEnum.EnrollmentFingerprint)?.EnrollmentCount ?? 0;
        public int? SmartphoneAccessPropertyCount => UserDetails?.AccessProperties?.FirstOrDefault(ac => ac.Type == AccessPropertyTypeEnum.SmartphoneDongle)?.EnrollmentCount ?? 0;
        public int? BleFobAccessPropertyCount => UserDetails?.AccessProperties?.FirstOrDefault(ac => ac.Type == AccessPropertyTypeEnum.BleFob)?.EnrollmentCount ?? 0;        
        public int? RfidCardAccessPropertyCount => UserDetails?.AccessProperties?.FirstOrDefault(ac => ac.Type == AccessPropertyTypeEnum.RfidCard)?.EnrollmentCount ?? 0;

        public UserDetailViewModel(UserDetailsDTO userDetails) {
            UserDetails = userDetails;
        }
    }
}
