/*
 * Carries a user's role, an optional UTC time window and an ordered permission list for one
 * system. Equality and hashing compare the list element by element, using UserPermissionDTO's
 * value equality.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;

    using FluentValidation;

    [TypewriterEnabled]
    public class UserSystemPermissionDTO
    {
        public UserRole UserRole { get; set; }
        public DateTime? StartTimestampUtc { get; set; }
        public DateTime? EndTimestampUtc { get; set; }
        public IReadOnlyList<UserPermissionDTO> Permissions { get; set; }

        public override bool Equals(object obj)
        {
            // Order matters: the same permissions in a different order are unequal. Each pair of
            // elements is compared with UserPermissionDTO.Equals.
            return obj is UserSystemPermissionDTO dto &&
                   UserRole == dto.UserRole &&
                   StartTimestampUtc == dto.StartTimestampUtc &&
                   EndTimestampUtc == dto.EndTimestampUtc &&
                   Permissions.SequenceEqual(dto.Permissions);
        }

        public override int GetHashCode()
        {
            // Permissions is hashed by contents in order, matching Equals.
            var hash = new HashCode();
            hash.Add(UserRole);
            hash.Add(StartTimestampUtc);
            hash.Add(EndTimestampUtc);
            // A null list adds nothing to the hash, so it hashes the same as an empty list.
            if (Permissions != null)
            {
                foreach (var permission in Permissions)
                {
                    hash.Add(permission);
                }
            }
            return hash.ToHashCode();
        }

        public override string ToString()
        {
            // Permissions are left out of this text. Only the role and the two timestamps appear.
            return $"{{{nameof(UserRole)}={UserRole}, {nameof(StartTimestampUtc)}={StartTimestampUtc}, {nameof(EndTimestampUtc)}={EndTimestampUtc}}}";
        }
    }

    public class UserSystemPermissionDTOValidator : AbstractValidator<UserSystemPermissionDTO>
    {
        public UserSystemPermissionDTOValidator()
        {
            RuleFor(dto => dto.UserRole).IsInEnum();
            // Null timestamps skip the check. A present one must come after a fixed cutoff date.
            RuleFor(dto => dto.StartTimestampUtc).GreaterThan(new DateTime(2019, 3, 1)).Unless(dto => !dto.StartTimestampUtc.HasValue);
            RuleFor(dto => dto.EndTimestampUtc).GreaterThan(new DateTime(2019, 3, 1)).Unless(dto => !dto.EndTimestampUtc.HasValue);
            RuleFor(dto => dto.Permissions).NotNull();
            // A null element fails NotNull, and the nested UserPermissionDTOValidator checks only
            // the elements that are not null.
            RuleForEach(_dto => _dto.Permissions).NotNull().SetValidator(new UserPermissionDTOValidator());
        }
    }
}
