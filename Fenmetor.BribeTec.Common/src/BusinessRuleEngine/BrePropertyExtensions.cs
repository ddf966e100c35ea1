/*
 * Wraps each kind of field property in a ValidatableBreProperty and attaches validation rules
 * derived from its bounds, with a readable message for each rule. Every overload returns null for
 * a null property and adds a rule only for the bounds that are set, so a property without bounds
 * gets a wrapper with no rules. Messages start from the display name. The date overload formats
 * bounds with a supplied format source, the currency overload uses the property's currency
 * formatting, and the rest use the value's default string form.
 */
using System.Text;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public static class BrePropertyExtensions
    {
        /// <summary>
        /// Adds a single combined length rule covering whichever of MinLength and MaxLength is set.
        /// </summary>
        public static ValidatableBreProperty<BreStringFieldProperty, string>
            ToValidatableProperty(this BreStringFieldProperty propertyMeta)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreStringFieldProperty, string>(propertyMeta);

            if (propertyMeta.MinLength.HasValue || propertyMeta.MaxLength.HasValue)
            {
                var messageBuilder = new StringBuilder();
                // Example: display name "Name" with MinLength 2 and MaxLength 10 gives "Name must
                // be more than 2 and less than 10 characters long". With only MaxLength 10 it
                // gives "Name must be less than 10 characters long".
                messageBuilder.Append(StringExtensions.ToFirstUpperCase(propertyMeta.DisplayName)).Append(" must be ");
                if (propertyMeta.MinLength.HasValue)
                {
                    messageBuilder.Append("more than ").Append(propertyMeta.MinLength);
                    if (propertyMeta.MaxLength.HasValue)
                    {
                        messageBuilder.Append(" and ");
                    }
                }
                if (propertyMeta.MaxLength.HasValue)
                {
                    messageBuilder.Append("less than ").Append(propertyMeta.MaxLength);
                }
                messageBuilder.Append(" characters long");

                // Both lengths are passed as they are, so the rule receives null for a length that
                // was not configured.
                validatableProperty.AddRule(new StringLengthValidationRule
                {
                    MinLength = propertyMeta.MinLength,
                    MaxLength = propertyMeta.MaxLength,
                    ValidationMessage = messageBuilder.ToString()
                });
            }

            return validatableProperty;
        }

        /// <summary>
        /// dateTimeFormatSource is dereferenced only when a bound is set, and then it must be
        /// non-null because it supplies the format string for the message.
        /// </summary>
        public static ValidatableBreProperty<BreDateTimeFieldProperty, System.DateTime?>
            ToValidatableProperty(this BreDateTimeFieldProperty propertyMeta, IFormatSource dateTimeFormatSource)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreDateTimeFieldProperty, System.DateTime?>(propertyMeta);

            if (propertyMeta.MinValue.HasValue)
            {
                // The minimum is inclusive: the value must compare more than or equal to MinValue.
                validatableProperty.AddRule(new CompareToValidationRule<System.DateTime?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = propertyMeta.MinValue,
                    ValidationMessage = "Minimum date is " + propertyMeta.MinValue?.ToString(dateTimeFormatSource.GetFormat())
                });
            }

            if (propertyMeta.MaxValue.HasValue)
            {
                // The maximum is inclusive as well, using LessOrEqualThan against MaxValue.
                validatableProperty.AddRule(new CompareToValidationRule<System.DateTime?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = propertyMeta.MaxValue,
                    ValidationMessage = "Maximum date is " + propertyMeta.MaxValue?.ToString(dateTimeFormatSource.GetFormat())
                });
            }

            return validatableProperty;
        }

        /// <summary>
        /// Bool fields have no bounds, so the wrapper is returned without rules.
        /// </summary>
        public static ValidatableBreProperty<BreBoolFieldProperty, bool?>
            ToValidatableProperty(this BreBoolFieldProperty propertyMeta)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreBoolFieldProperty, bool?>(propertyMeta);

            return validatableProperty;
        }

        /// <summary>
        /// DisplayName is lower-cased for the message, so it must be non-null whenever a bound is
        /// set. Example: display name "Age" with MinValue 18 gives "Minimum age is 18".
        /// </summary>
        public static ValidatableBreProperty<BreIntFieldProperty, int?>
            ToValidatableProperty(this BreIntFieldProperty propertyMeta)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreIntFieldProperty, int?>(propertyMeta);

            if (propertyMeta.MinValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<int?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = propertyMeta.MinValue,
                    ValidationMessage = $"Minimum {propertyMeta.DisplayName.ToLower()} is {propertyMeta.MinValue}"
                });
            }

            if (propertyMeta.MaxValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<int?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = propertyMeta.MaxValue,
                    ValidationMessage = $"Maximum {propertyMeta.DisplayName.ToLower()} is {propertyMeta.MaxValue}"
                });
            }

            return validatableProperty;
        }

        /// <summary>
        /// Follows the integer overload, and the bound is written in the message with decimal's
        /// default string form rather than as a currency amount.
        /// </summary>
        public static ValidatableBreProperty<BreDecimalFieldProperty, decimal?>
            ToValidatableProperty(this BreDecimalFieldProperty propertyMeta)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreDecimalFieldProperty, decimal?>(propertyMeta);

            if (propertyMeta.MinValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<decimal?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = propertyMeta.MinValue,
                    ValidationMessage = $"Minimum {propertyMeta.DisplayName.ToLower()} is {propertyMeta.MinValue}"
                });
            }

            if (propertyMeta.MaxValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<decimal?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = propertyMeta.MaxValue,
                    ValidationMessage = $"Maximum {propertyMeta.DisplayName.ToLower()} is {propertyMeta.MaxValue}"
                });
            }

            return validatableProperty;
        }

        /// <summary>
        /// Overloads are chosen by the static type, so a currency field held as
        /// BreDecimalFieldProperty gets the decimal overload and plain number messages instead of
        /// currency text.
        /// </summary>
        public static ValidatableBreProperty<BreCurrencyFieldProperty, decimal?>
            ToValidatableProperty(this BreCurrencyFieldProperty propertyMeta)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreCurrencyFieldProperty, decimal?>(propertyMeta);

            if (propertyMeta.MinValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<decimal?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = propertyMeta.MinValue,
                    ValidationMessage = "Minimum " + propertyMeta.DisplayName.ToLower() + " is " + propertyMeta.CurrencyFormattedMinValue
                });
            }

            if (propertyMeta.MaxValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<decimal?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = propertyMeta.MaxValue,
                    ValidationMessage = "Maximum " + propertyMeta.DisplayName.ToLower() + " is " + propertyMeta.CurrencyFormattedMaxValue
                });
            }

            return validatableProperty;
        }

        /// <summary>
        /// Bounds appear in TimeSpan's default form, for example nine and a half hours prints as
        /// 09:30:00.
        /// </summary>
        public static ValidatableBreProperty<BreTimeFieldProperty, System.TimeSpan?>
            ToValidatableProperty(this BreTimeFieldProperty propertyMeta)
        {
            if (propertyMeta == null) return null;

            var validatableProperty = new ValidatableBreProperty<BreTimeFieldProperty, System.TimeSpan?>(propertyMeta);

            if (propertyMeta.MinValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<System.TimeSpan?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = propertyMeta.MinValue,
                    ValidationMessage = $"Minimum time is {propertyMeta.MinValue}"
                });
            }

            if (propertyMeta.MaxValue.HasValue)
            {
                validatableProperty.AddRule(new CompareToValidationRule<System.TimeSpan?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = propertyMeta.MaxValue,
                    ValidationMessage = $"Maximum time is {propertyMeta.MaxValue}"
                });
            }

            return validatableProperty;
        }
    }
}
