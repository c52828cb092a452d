using System;
using System.ComponentModel;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Display texts of enum members from their LFCDescription attributes.
    /// </summary>
    internal static class DescriptionUtil
    {
        /// <summary>
        /// The localized description of the member; a member without a description attribute gives
        /// its own name.
        /// </summary>
        public static string GetDescription(Type enumType, string member)
        {
            var field = enumType.GetField(member);
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? member : attribute.Description;
        }
    }
}
