using System;

using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard
{

    /// <summary>
    /// Carries the enrollment choices across the wizard pages. Only AccessPointId can change after
    /// construction.
    /// </summary>
    public abstract class EnrollmentData
    {
        /// <summary>
        /// uid of the user
        /// </summary>
        public Guid UserId { get; }


        /// <summary>
        /// the desired access point id
        /// </summary>
        public int AccessPointId { get; private set; }


        /// <summary>
        /// flag to indicate that a re-enrollment is taking place
        /// </summary>
        public bool IsReEnrollment { get; }


        /// <summary>
        /// flag to indicate if the enrollment process is for a new user
        /// </summary>
        public bool IsNewUser { get; }


        /// <summary>
        /// flag to indicate if the enrollment process should navigate back to the user view
        /// </summary>
        public bool ReturnToUserDetails { get; }


        /// <summary>
        /// flag to indicate if the enrollment process should navigate to the function assignment page after enrolling a new user
        /// </summary>
        public bool AssignFunction { get; }


        protected EnrollmentData(Guid uid, bool isNewUser, bool returnToUserDetails, bool assignFunction = true, bool isReEnrollment = false, int accessPointId = 0)
        {
            this.UserId = uid;
            // Zero means no access point yet; IsReadyForEnrollment treats it as not ready.
            this.AccessPointId = accessPointId;
            this.IsReEnrollment = isReEnrollment;
            this.IsNewUser = isNewUser;
            this.ReturnToUserDetails = returnToUserDetails;
            this.AssignFunction = assignFunction;
        }


        public abstract bool IsReadyForEnrollment();
        public abstract bool HasAccessProperty();


        /// <summary>
        /// Called by both wizards once the access point is known, overwriting any value given at
        /// construction.
        /// </summary>
        public void UpdateAccessPointId(int accessPointId)
        {
            this.AccessPointId = accessPointId;
        }

    }

    public class FingerEnrollmentData : EnrollmentData
    {

        public FingerIdentifier Finger { get; set; }

        public FingerEnrollmentData(Guid uid, bool isNewUser, bool returnToUserDetails = false, bool assignFunction = true, FingerIdentifier fid = FingerIdentifier.None, bool isReEnrollment = false, int accessPointId = 0) : base(uid, isNewUser, returnToUserDetails, assignFunction, isReEnrollment, accessPointId )
        {
            this.Finger = fid;
        }


        /// <summary>
        /// All three are required: a user id other than empty, a chosen finger and an access point
        /// other than zero.
        /// </summary>
        public override bool IsReadyForEnrollment()
        {
            return this.UserId != Guid.Empty && this.HasAccessProperty() && this.AccessPointId != 0;
        }

        public override bool HasAccessProperty()
        {
            // FingerIdentifier.None is the default and means no finger has been chosen yet.
            return this.Finger != FingerIdentifier.None;
        }

    }
}
