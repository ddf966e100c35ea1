/*
 * Turns a UiFieldDto into typed field rules. FromDto copies the display flags, parses the rule
 * strings into T with the type's TypeConverter and the invariant culture, clamps the default
 * between the parsed minimum and maximum, and then sets Value from either the edit value or the
 * default. A string that fails to parse leaves its property at default(T) and does not throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class BusinessRules<T>
    {
        public T DefaultValue { get; set; }

        public T EditValue { get; set; }

        public T Value { get; set; }

        public T MinValue { get; set; }

        public T MaxValue { get; set; }

        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        public bool IsRequired { get; set; }

        public bool IsVisible { get; set; }

        public bool IsEditable { get; set; }

        public string FormatValue { get; set; }

        public bool LocalValidation { get; set; }       

        public bool HasDiscount { get; set; }

        public bool IsDistinct { get; set; }

        public static BusinessRules<T> FromDto(UiFieldDto uiField, bool edit)
        {
            if (uiField == null)
            {
                return null;
            }

            // IsRequired starts as false and becomes true only through UiFieldRules.Required, so a
            // field with no rules object is never required.
            var uiFieldBusinessRule = new BusinessRules<T>
            {
                IsVisible = uiField.IsVisible,
                IsEditable = uiField.IsEditable,
                FormatValue = uiField.Formatting,
                IsRequired = false
            };
            if (uiField.UiFieldRules != null)
            {
                Rules uiFieldRule = uiField.UiFieldRules;

                uiFieldBusinessRule.IsRequired = uiFieldRule.Required;
                if (TryParse(uiFieldRule.DefaultValue, out T defaultValue))
                {
                    uiFieldBusinessRule.DefaultValue = defaultValue;
                }

                if (TryParse(uiFieldRule.MinValue, out T minValue))
                {
                    uiFieldBusinessRule.MinValue = minValue;

                    // The minimum is applied before the maximum, so when the bounds cross, the
                    // maximum wins: a default of 7 with min 10 and max 5 becomes 10, then 5. For a
                    // value type such as int this null check always passes, so an unparsed default
                    // of 0 with min 10 is raised to 10.
                    if (uiFieldBusinessRule.DefaultValue != null && Compare(uiFieldBusinessRule.DefaultValue, minValue) < 0)
                    {
                        uiFieldBusinessRule.DefaultValue = minValue;
                    }
                }

                if (TryParse(uiFieldRule.MaxValue, out T maxValue))
                {
                    uiFieldBusinessRule.MaxValue = maxValue;

                    if (uiFieldBusinessRule.DefaultValue != null && Compare(uiFieldBusinessRule.DefaultValue, maxValue) > 0)
                    {
                        uiFieldBusinessRule.DefaultValue = maxValue;
                    }
                }

                // Only a non-empty string matters here; its content is not read.
                if (!string.IsNullOrEmpty(uiFieldRule.LocalValidation))
                {
                    uiFieldBusinessRule.LocalValidation = true;
                }

                uiFieldBusinessRule.MaxLength = uiFieldRule.MaxLength;
                uiFieldBusinessRule.MinLength = uiFieldRule.MinLength;
                uiFieldBusinessRule.IsDistinct = uiFieldRule.IsDistinct;
            }

            // uiField is known to be non-null here, so only a null EditValue or a null inner Value
            // makes the parse fail.
            if (TryParse(uiField?.EditValue?.Value, out T editValue))
            {
                uiFieldBusinessRule.EditValue = editValue;
            }

            if (uiField.Options != null)
            {
                // A missing or unparsable "hasDiscounts" option leaves HasDiscount false, because
                // bool.TryParse outputs false when it fails.
                if (uiField.Options.TryGetValue("hasDiscounts", out string hasDiscounts))
                {
                    bool.TryParse(hasDiscounts, out bool hasDiscountValue);
                    uiFieldBusinessRule.HasDiscount = hasDiscountValue;
                }
            }

            // When edit is true, Value takes the edit value even if none was parsed, in which case
            // Value is default(T).
            uiFieldBusinessRule.Value = edit ? uiFieldBusinessRule.EditValue : uiFieldBusinessRule.DefaultValue;

            return uiFieldBusinessRule;
        }

        #region Private methods

        /// <summary>
        /// Returns false and outputs default(T0) for null input, for text the converter rejects and
        /// for any exception thrown during conversion.
        /// </summary>
        private static bool TryParse<T0>(string input, out T0 result)
        {
            result = default(T0);
            if (input == null)
            {
                return false;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T0));
                if (converter == null || !converter.IsValid(input))
                {
                    return false;
                }

                result = (T0)converter.ConvertFromString(null, CultureInfo.InvariantCulture, input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Orders two values with Comparer&lt;T&gt;.Default; a negative result means first sorts
        /// before second.
        /// </summary>
        private static int Compare(T first, T second)
        {
            Comparer<T> defaultComparer = Comparer<T>.Default;

            if (defaultComparer == null)
            {
                throw new InvalidOperationException("There is no default comparer for type: " + typeof(T).Name);
            }

            return defaultComparer.Compare(first, second);
        }

        #endregion
    }
}
