/*
 * Immutable result of an enrollment for one access property, compared by value.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class EnrollmentResponseDTO
    {        
        public EnrollmentResponseDTO(Guid accessPropertyId, bool isSucceeded)
        {
            AccessPropertyId = accessPropertyId;
            IsSucceeded = isSucceeded;
        }

        public Guid AccessPropertyId { get; }

        public bool IsSucceeded { get; }

        /// <summary>
        /// Equal when both the property id and the success flag match. The type pattern returns
        /// false for null or any other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is EnrollmentResponseDTO other &&
                   AccessPropertyId.Equals(other.AccessPropertyId) &&
                   IsSucceeded == other.IsSucceeded;
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal instances land in the same bucket
        /// in sets and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(AccessPropertyId, IsSucceeded);
        }
    }

    public class EnrollmentResponseDTOValidator : FluentValidation.AbstractValidator<EnrollmentResponseDTO>
    {
        public EnrollmentResponseDTOValidator()
        {
            // Only the id is checked, so a failed result (IsSucceeded false) is still valid.
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
        }
    }
}
