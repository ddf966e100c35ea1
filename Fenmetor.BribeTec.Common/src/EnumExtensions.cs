/*
 * Converts between enum values and the text of their Description attributes by reflection over the
 * enum's fields, in both directions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Fenmetor.BribeTec.Common
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            // A value with no single named member, such as a combination of flags or an undefined
            // number, finds no member here, so the method falls back to the value's ToString text.
            var enumField = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return enumField?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        public static T GetEnumValueFromDescription<T>(this string description)
        {
            var type = typeof(T);
            if (!type.IsEnum)
                throw new ArgumentException("This type is not supported.");

            var descriptions = type.GetFields();
            var withAttributes = descriptions.SelectMany(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false), (f, a) => new { Field = f, Att = a });
            // Matching is exact and case-sensitive. No match gives default(T), and two fields with
            // the same description make SingleOrDefault throw InvalidOperationException.
            var result = withAttributes.SingleOrDefault(a => ((DescriptionAttribute)a.Att).Description == description);
            return result != null ? (T)result.Field.GetRawConstantValue() : default(T);
        }
    }
}
