/*
 * Extension method that returns an enum value's Description attribute text, or its name when it
 * has none.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Layer.Common.DataContracts.Enums.Helper
{
    public static class EnumHelper
    {
        /// <summary>
        /// Looks up the field named by value.ToString(); e.g. a member marked [Description("Open")]
        /// returns "Open", and an unmarked member returns its own name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return
                value.GetType()
                  .GetField(value.ToString())
                  .GetCustomAttributes(typeof(DescriptionAttribute), false)
        .Cast<DescriptionAttribute>()
                  .FirstOrDefault()
                  ?.Description ?? value.ToString();
        }
    }
}
