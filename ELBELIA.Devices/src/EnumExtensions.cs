/*
 * Reads the Description of the DisplayAttribute on an enum member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace ELBELIA.Devices
{
    public static class EnumExtensions
    {
        public static string GetDisplayDescription(this Enum enumValue)
        {
            // Lookup uses the ToString name, so combined flags or undefined numbers match no
            // member and return null.
            MemberInfo info = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            if (info == null)
            {
                return null;
            }

            var attribute = info.GetCustomAttribute<DisplayAttribute>();
            return attribute?.GetDescription();
        }
    }
}
