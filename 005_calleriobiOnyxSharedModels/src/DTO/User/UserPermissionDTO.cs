/*
 * Pairs a permission group with a permission type as a value object. Two instances are equal when
 * both enums match, and hashing uses the same two fields, so an instance works as a set or
 * dictionary key.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using global::System;

    using FluentValidation;

    [Serializable]
    [TypewriterEnabled]
    public class UserPermissionDTO
    {
        public UserPermissionDTO() { }
        public UserPermissionDTO(PermissionGroupEnum group, PermissionTypeEnum type)
        {
            Group = group;
            Type = type;
        }

        public PermissionGroupEnum Group { get; set; }
        public PermissionTypeEnum Type { get; set; }

        public override bool Equals(object obj)
        {
            return obj is UserPermissionDTO dto &&
                   Group == dto.Group &&
                   Type == dto.Type;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Group, Type);
        }

        public override string ToString()
        {
            // Escaped braces wrap the text, so a group G with type T prints as {Group=G, Type=T}.
            return $"{{{nameof(Group)}={Group}, {nameof(Type)}={Type}}}";
        }
    }

    public class UserPermissionDTOValidator : AbstractValidator<UserPermissionDTO>
    {
        public UserPermissionDTOValidator()
        {
            RuleFor(dto => dto.Group).IsInEnum();
            RuleFor(dto => dto.Type).IsInEnum();
        }
    }
}
