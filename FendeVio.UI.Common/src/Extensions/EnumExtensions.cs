using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FendeVio.UI.Common.Extensions
{
    /// <summary>
    /// One member of an enum as a list entry: its value, its integer value and its display text.
    /// </summary>
    public class EnumItem
    {
        public EnumItem(Enum value)
        {
            Value = value;
            Index = Convert.ToInt32(value);
            Description = value.GetDescription();
        }

        /// <summary>The enum member.</summary>
        public Enum Value { get; }

        /// <summary>The member's integer value.</summary>
        public int Index { get; }

        /// <summary>The member's [Description] text, else its name.</summary>
        public string Description { get; }

        public override string ToString() => Description;
    }

    /// <summary>
    /// An enum member with its display text, for lists built by callers.
    /// </summary>
    public class EnumerationMember
    {
        public object Value { get; set; }

        public string Description { get; set; }

        public override string ToString() => Description;
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] text of an enum member, else its name (also for values with no named
        /// member).
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// The members of an enum type, in declaration order, as list entries.
        /// </summary>
        public static List<EnumItem> ToList(this Type enumType)
        {
            if (enumType == null || !enumType.IsEnum)
            {
                throw new ArgumentException("An enum type is needed.", nameof(enumType));
            }

            return Enum.GetValues(enumType).Cast<Enum>().Select(value => new EnumItem(value)).ToList();
        }

        /// <summary>
        /// The name of an enum member (its value as text for values with no named member).
        /// </summary>
        public static string GetName(this Enum value) => Enum.GetName(value.GetType(), value) ?? value.ToString();
    }
}
