/*
 * Models a credential that links a user to a way of gaining access, either a smartphone or a
 * finger, together with the function ids that credential may trigger. Attributes bound the
 * individual fields. Validate adds the cross-field rule about which types carry a finger
 * identifier.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
    using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

    public sealed class AccessProperty : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<Guid>
    {
        [Required]
        [MustBeDefined(typeof(AccessPropertyTypeEnum))]
        public AccessPropertyTypeEnum Type { get; set; }

        [Required]
        public Guid UserId { get; set; }

        public bool? Enrolled { get; set; }

        public FingerIdentifier? FingerId { get; set; }

        /// <summary>
        /// At most 18 function ids are allowed. Because this is a set, adding a duplicate id stores
        /// it only once.
        /// </summary>
        [Required]
        [CollectionCount(maximumCount: 18)]
        public ISet<int> AssignedFunctions { get; set; }

        public AccessProperty(Guid id, Guid userId, AccessPropertyTypeEnum type, FingerIdentifier? fingerId = null, bool? enrolled = null)
            : base(id)
        {
            this.Type = type;
            this.UserId = userId;
            this.FingerId = fingerId;
            this.Enrolled = enrolled;
            // Starts as an empty set, so Required passes and callers can add ids without a null
            // check.
            this.AssignedFunctions = new HashSet<int>();
        }

        /// <summary>
        /// Yields one error for each broken pairing: a Smartphone with FingerId set, or a Finger
        /// without one. FingerId is not constrained for any other type.
        /// </summary>
        public override IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(ValidationContext validationContext)
        {
            if (this.Type == AccessPropertyTypeEnum.Smartphone)
            {
                if (this.FingerId.HasValue)
                {
                    yield return new System.ComponentModel.DataAnnotations.ValidationResult("Smartphone must not have a FingerId");
                }
            }

            if (this.Type == AccessPropertyTypeEnum.Finger)
            {
                if (!this.FingerId.HasValue)
                {
                    yield return new System.ComponentModel.DataAnnotations.ValidationResult("Finger must have a FingerId");
                }
            }
        }
    }
}
