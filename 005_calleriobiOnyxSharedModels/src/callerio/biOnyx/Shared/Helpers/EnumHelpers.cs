using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Helpers
{
    public static class EnumHelpers
    {
        /// <summary>
        /// The value of the member's [EnumMember(Value = ...)], or its name when it has none; this is the
        /// text an enum member is serialized as.
        /// </summary>
        public static string GetEnumMemberValue<T>(T value) where T : Enum
        {
            var name = value.ToString();
            var member = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static);
            var attribute = member?.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault();
            return attribute?.Value ?? name;
        }
    }
}
