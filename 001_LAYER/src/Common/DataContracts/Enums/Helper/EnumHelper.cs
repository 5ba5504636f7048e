/*
 * Extension method that returns an enum value's Description attribute text, or the value's name
 * when there is no attribute or its text is null.
 */
using System;
using System.ComponentModel;

namespace Layer.Common.DataContracts.Enums.Helper
{
    public static class EnumHelper
    {
        public static string GetDescription(this Enum value)
        {
            var attr = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            return attr.Length > 0 ? attr[0].Description ?? value.ToString() : value.ToString();
        }
    }
}
