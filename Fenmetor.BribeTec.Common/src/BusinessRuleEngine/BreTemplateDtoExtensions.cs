/*
 * Lookup helpers over a dto: finding a property by name, and reading typed rule, option or value
 * entries. All three typed readers go through one helper that parses the stored string into the
 * requested type.
 */
using System.Linq;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public static class BreTemplateDtoExtensions
    {
        /// <summary>
        /// Returns the first property whose name matches exactly and case-sensitively. It returns
        /// null when the name is empty, the template or its list is null, or nothing matches.
        /// </summary>
        public static BrePropertyDto TryGetProperty(this BreTemplateDto templateDto, string propertyName)
        {
            return string.IsNullOrEmpty(propertyName) || templateDto?.Properties == null 
                ? null 
                : templateDto.Properties.FirstOrDefault(x => x.Name == propertyName);
        }

        public static bool TryGetRule<T>(this BrePropertyDto propertyDto, string key, out T result)
        {
            return TryGetDictionaryValue(key, propertyDto?.Rules, out result);
        }

        public static bool TryGetOption<T>(this BrePropertyDto propertyDto, string key, out T result)
        {
            return TryGetDictionaryValue(key, propertyDto?.Options, out result);
        }

        public static bool TryGetValue<T>(this BrePropertyDto propertyDto, string key, out T result)
        {
            return TryGetDictionaryValue(key, propertyDto?.Values, out result);
        }

        private static bool TryGetDictionaryValue<T>(
            string key,
            System.Collections.Generic.Dictionary<string, string> dict,
            out T result)
        {
            // result is reset before any check, so callers get default(T) whenever false comes
            // from an empty key, a null dictionary or a missing key.
            result = default(T);
            if (string.IsNullOrEmpty(key) || dict == null || !dict.ContainsKey(key)) return false;

            return dict[key].TryParse(out result);
        }
    }
}
