/*
 * Validation attribute that rejects any value equal to the default instance of a given type; that
 * instance is built once with Activator.CreateInstance.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes
{
    using System;
    using System.ComponentModel.DataAnnotations;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class NotDefaultValueAttribute : ValidationAttribute
    {
        private readonly object defaultValue;

        public NotDefaultValueAttribute(Type type)
        {
            this.defaultValue = Activator.CreateInstance(type);
        }

        public override bool IsValid(object value)
        {
            // For an enum the default is the member with value zero. object.Equals compares the
            // boxed values, so only that member fails.
            return !Equals(value, this.defaultValue);
        }
    }
}
