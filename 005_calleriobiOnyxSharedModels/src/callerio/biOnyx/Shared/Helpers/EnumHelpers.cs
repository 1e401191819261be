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
        /// text an enum member is serialized as. When several members share the value, the one with an
        /// [EnumMember] wins, else the first declared.
        /// </summary>
        public static string GetEnumMemberValue<T>(T value) where T : Enum
        {
            var members = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => Equals(f.GetValue(null), value))
                .OrderBy(f => f.MetadataToken)
                .ToList();

            foreach (var member in members)
            {
                var attribute = member.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault();
                if (attribute?.Value != null)
                {
                    return attribute.Value;
                }
            }

            return members.Count > 0 ? members[0].Name : value.ToString();
        }
    }
}
