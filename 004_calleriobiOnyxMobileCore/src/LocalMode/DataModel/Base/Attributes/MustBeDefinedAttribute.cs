/*
 * Validation attribute that accepts a value only when it equals a declared member of the enum type
 * given at construction.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public sealed class MustBeDefinedAttribute : ValidationAttribute
    {
        private readonly Type enumType;

        public MustBeDefinedAttribute(Type enumType)
        {
            // A non-enum type is rejected as soon as the attribute instance is created, not later
            // at validation.
            if (!enumType.IsEnum)
            {
                throw new NotSupportedException($"The {nameof(MustBeDefinedAttribute)} does not support type {enumType?.FullName ?? "null"}.");
            }

            this.enumType = enumType;
        }

        public override bool IsValid(object value)
        {
            // A value cast from an integer that matches no member makes Enum.IsDefined return
            // false, so the property fails.
            return Enum.IsDefined(this.enumType, value);
        }
    }
}
