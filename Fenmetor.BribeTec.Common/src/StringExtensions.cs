/*
 * String helpers: a generic parse through TypeDescriptor converters and a first-letter
 * capitaliser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Fenmetor.BribeTec.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns false with result left at default(T) for null input, a type with no usable
        /// converter, text the converter rejects, or any exception during conversion. The
        /// conversion itself uses the invariant culture; for example,
        /// "12.5".TryParse&lt;decimal&gt; gives true and 12.5.
        /// </summary>
        public static bool TryParse<T>(this string val, out T result)
        {
            result = default(T);

            if (val == null)
            {
                return false;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter == null || !converter.IsValid(val))
                {
                    return false;
                }

                result = (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, val);
                return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        public static string ToFirstUpperCase(this string input)
        {
            // Null or empty input returns null, not an empty string.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // The rest of the string is lowercased, so "hELLO" becomes "Hello". ToUpper and
            // ToLower use the current culture.
            return input.Length == 1
                ? input.ToUpper()
                : input.Remove(1).ToUpper() + input.Substring(1).ToLower();
        }
    }
}
