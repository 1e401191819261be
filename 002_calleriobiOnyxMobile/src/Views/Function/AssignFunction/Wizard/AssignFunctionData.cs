using System;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard
{
    /// <summary>
    /// Data needed for a successfull finger assignment
    /// </summary>
    public class AssignFunctionData
    {
        /// <summary>
        /// Gets the unique identifier of the fingeprint which is to be used.
        /// </summary>
        public Guid AccessPropertyId { get; }

        /// <summary>
        /// Gets the unique identifier of the user to who the fingerprint should be assigned
        /// </summary>
        public Guid UserId { get; private set; }

        /// <summary>
        /// Gets the title of the fingerprint with which it gets displayed.
        /// </summary>
        public string AccessPropertyDisplayTitle { get; }

        /// <summary>
        /// Gets the finger from the enrolled fingeprints with which a new function is assigned
        /// </summary>
        public FingerIdentifier? SelectedFinger { get; }

        /// <summary>
        /// Gets the unique identifier of the AccessPoint to which the new function should be assigned
        /// </summary>
        public int AccessPointId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssignFunctionData"/> class.
        /// </summary>
        /// <param name="accessPropertyId">AccessPropertyId of the selected finger with which a new function should be assigned</param>
        /// <param name="userId">UserId of the user to who the fingerprint belongs</param>
        /// <param name="accessPropertyTitle">Title of the finger from the selected fingerprint</param>
        /// <param name="accessPointId">AccessPointId to which a new function should be assigned</param>
        /// <param name="selectedFinger">Actual finger of the selected fingerprint</param>
        public AssignFunctionData(Guid accessPropertyId, Guid userId, string accessPropertyTitle, int accessPointId, FingerIdentifier? selectedFinger = null)
        {
            // No argument is validated; Guid.Empty, a null title or a zero access point id are
            // stored as given.
            AccessPropertyId = accessPropertyId;
            UserId = userId;
            AccessPropertyDisplayTitle = accessPropertyTitle;
            // Optional, but AssignFunctionWizard.AddFunction reads SelectedFinger.Value, so the
            // finger must be set before the wizard reaches that step.
            SelectedFinger = selectedFinger;
            AccessPointId = accessPointId;
        }
    }
}
