/*
 * Turns server-supplied BusinessRules<T> metadata (value, bounds, required, editable and visible
 * flags) into BusinessRuleField<T> objects with validation rules attached, for notes, dates,
 * times, quantity, prices and telephone extensions. Each public factory returns null for missing
 * metadata, then picks a starting value, copies the display flags and adds required, compare,
 * range or collection rules only where the metadata asks for them. The one-off and recurrent start
 * dates differ only in how value and bounds are chosen, so both end in CreateStartDateInternal.
 * Parking dates read their metadata from the selected booking's OnSelect events instead of taking
 * it as an argument. Price factories round the numbers in their messages to a decimal count taken
 * from the metadata's format string. No state is kept between calls; each call builds a new field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.Helpers
{
    /// <summary>
    /// Stateless set of factory methods; callers get back a fully configured field or null, and
    /// must attach it to their own form model.
    /// </summary>
    public static class BusinessRuleFieldFactory
    {
        /// <summary>
        /// Copies value, flags and MaxLength straight from the metadata; MaxLength is set as a
        /// field property here, not enforced by a validation rule.
        /// </summary>
        public static BusinessRuleField<string> CreateNotesField(BusinessRules<string> notesMetadata)
        {
            // Every factory returns null when its metadata is missing, so callers must allow for
            // an absent field.
            if (notesMetadata == null)
            {
                return null;
            }

            // Only this factory copies MaxLength onto the field; the date, time and price fields
            // carry no length setting.
            var notesField = new BusinessRuleField<string>
            {
                Value = notesMetadata.Value,
                IsEditable = notesMetadata.IsEditable,
                IsVisible = notesMetadata.IsVisible,
                MaxLength = notesMetadata.MaxLength
            };

            // No other rule is attached, so an optional note accepts any text, including empty.
            if (notesMetadata.IsRequired)
            {
                notesField.AddRule(new RequiredValidationRule<string>
                {
                    ValidationMessage = "Note is required"
                });
            }

            return notesField;
        }

        /// <summary>
        /// Chooses the start date and its bounds for a one-off sale from booking kind and the
        /// volume-sale flag, then hands them to CreateStartDateInternal to build the rules. For
        /// example, a direct booking that is not a volume sale with no stored value gets value, min
        /// and max all equal to DateTime.Today, so any other day fails the compare rules.
        /// </summary>
        public static BusinessRuleField<DateTime?> CreateStartDateFieldOneOff(BusinessRules<DateTime?> startDateMetadata, bool isDirectBooking, bool isShortBooking,
            RelationshipBooking selectedBooking, IFormatSource dateFormatSource, bool isVolumeSale)
        {
            if (startDateMetadata == null)
            {
                return null;
            }

            DateTime? value;
            DateTime? minValue;
            DateTime? maxValue;

            // The booking-based branch runs only for a non-direct short booking; a direct short
            // booking falls through to the today-based branch.
            if (!isDirectBooking && isShortBooking)
            {
                // Only the date part of the booking start is kept, so time of day never affects
                // the bounds; with no booking selected this is null and no min or max rule is
                // added.
                var startDate = selectedBooking?.StartDate.Date;

                // A stored metadata value takes priority over the booking's start date, even if it
                // lies outside the booking-derived bounds, in which case the compare rules flag
                // it.
                value = startDateMetadata.Value ?? startDate;
                // Outside volume sales, min and max are both the booking's start date, which pins
                // the field to that one day.
                minValue = isVolumeSale ? startDateMetadata.MinValue : startDate;
                // For volume sales both bounds come from metadata; a null there means
                // CreateStartDateInternal adds no rule for that side.
                maxValue = isVolumeSale ? startDateMetadata.MaxValue : startDate;
            }
            else
            {
                // With no stored value the field defaults to today, and outside volume sales it
                // can only be today.
                value = startDateMetadata.Value ?? DateTime.Today;
                minValue = isVolumeSale ? startDateMetadata.MinValue : DateTime.Today;
                maxValue = isVolumeSale ? startDateMetadata.MaxValue : DateTime.Today;
            }

            // Rule building is shared so that one-off and recurrent start dates produce the same
            // messages and rule order.
            return CreateStartDateInternal(startDateMetadata, value, minValue, maxValue, dateFormatSource);
        }

        /// <summary>
        /// Chooses the recurrent start date's value and bounds from three cases: editing an
        /// existing sale, a new direct-booking sale, or a new sale on a selected booking, then
        /// builds the field via CreateStartDateInternal.
        /// </summary>
        public static BusinessRuleField<DateTime?> CreateStartDateFieldRecurrent(BusinessRules<DateTime?> startDateMetadata, bool isDirectBooking, bool addSale,
            BusinessRules<DateTime?> endDateMetadata, RelationshipBooking selectedBooking, IFormatSource dateFormatSource)
        {
            if (startDateMetadata == null)
            {
                return null;
            }

            DateTime? value = null;
            DateTime? minValue = null;
            DateTime? maxValue = null;

            // When editing an existing entry, the upper bound comes from the end date metadata,
            // not the start date's own maximum.
            if (!addSale)
            {
                // The stored value is kept as is, even when null; no default is filled in while
                // editing.
                value = startDateMetadata.Value;
                minValue = startDateMetadata.MinValue;
                // Here endDateMetadata must not be null, even though startDateMetadata is checked.
                maxValue = endDateMetadata.MaxValue;
            }
            else if (isDirectBooking)
            {
                // A new direct-booking sale starts today with no upper bound.
                value = DateTime.Today;
                // The minimum of today rejects any past start date for a new direct sale.
                minValue = DateTime.Today;
                maxValue = null;
            }
            else
            {
                // With no selected booking both are null, so the field starts empty and no min or
                // max rule is added.
                var startDate = selectedBooking?.StartDate;
                var endDate = selectedBooking?.EndDate;

                // For a sale on an existing booking, start keeps the booking's full date and time,
                // unlike the one-off case, and is bounded by the booking's own period.
                value = startDate;
                minValue = startDate;
                maxValue = endDate;
            }

            return CreateStartDateInternal(startDateMetadata, value, minValue, maxValue, dateFormatSource);
        }

        /// <summary>
        /// Builds the parking end date from the booking's event metadata, snaps its value to the
        /// month's last day and ties it to the start date field through a pair rule. The startDate
        /// argument is held by reference inside the rule, so the caller must pass the same object
        /// the form uses for the start date.
        /// </summary>
        public static BusinessRuleField<DateTime?> CreateEndDateFieldParking(bool addSale, RelationshipBooking selectedBooking,
            ValidatableObject<DateTime?> startDate, IFormatSource dateFormatSource)
        {
            // The parking end date comes from the booking's OnSelect event named "EndDate", not
            // from metadata passed in; with no booking or no such event, FromDto gets null.
            var endDateDto = selectedBooking?.Events?.OnSelect?.FirstOrDefault(f => f?.Name == "EndDate");
            // The second argument is true only when not adding a sale.
            var endDateMetadata = BusinessRules<DateTime?>.FromDto(endDateDto, !addSale);

            if (endDateMetadata == null)
            {
                return null;
            }

            DateTime? minValue = null;
            DateTime? maxValue = null;

            // Bounds come straight from the event metadata, with no booking-based or today-based
            // adjustment as in the other date factories.
            minValue = endDateMetadata.MinValue;
            maxValue = endDateMetadata.MaxValue;

            // Value is read through .Value, so the event metadata must carry a date; it is then
            // moved to the month's last day, so a date in March becomes March 31 at midnight.
            // LocalValidation is copied only in this factory.
            var endDateField = new BusinessRuleField<DateTime?>
            {
                Value = GetLastDayOfMonth(endDateMetadata.Value.Value),
                IsDirty = true,
                LocalValidation = endDateMetadata.LocalValidation,
                IsEditable = endDateMetadata.IsEditable,
                IsVisible = endDateMetadata.IsVisible
            };

            if (endDateMetadata.IsRequired)
            {
                endDateField.AddRule(new RequiredValidationRule<DateTime?>
                {
                    ValidationMessage = "End date is required"
                });
            }

            // Bound messages format the date with dateFormatSource.GetFormat(), so they follow the
            // same format as the rest of the screen.
            if (minValue.HasValue)
            {
                endDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue,
                    ValidationMessage = $"Minimum date is {minValue?.ToString(dateFormatSource.GetFormat())}"
                });
            }

            if (maxValue.HasValue)
            {
                endDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue,
                    ValidationMessage = $"Maximum date is {maxValue?.ToString(dateFormatSource.GetFormat())}"
                });
            }

            // This rule compares against the live start date object, so it re-checks when the
            // start date changes; '>' means the end must be strictly later, so the same day fails.
            endDateField.AddRule(new DatePairValidationRule(startDate, '>')
            {
                Owner = endDateField,
                ValidationMessage = "End date should be later than start date"
            });

            // The returned field carries up to four rules: required, minimum, maximum and the
            // start/end pair check.
            return endDateField;
        }

        /// <summary>
        /// Chooses the recurrent end date's value and bounds by the same three cases as the
        /// recurrent start date, then adds required, min and max rules; unlike the parking end date
        /// it has no rule linking it to the start date.
        /// </summary>
        public static BusinessRuleField<DateTime?> CreateEndDateFieldRecurrent(BusinessRules<DateTime?> endDateMetadata,
            bool isDirectBooking, bool addSale, RelationshipBooking selectedBooking,
            IFormatSource dateFormatSource)
        {
            if (endDateMetadata == null)
            {
                return null;
            }

            DateTime? value = null;
            DateTime? minValue = null;
            DateTime? maxValue = null;

            // When editing, a stored value wins; otherwise a direct booking defaults to one year
            // ahead and other bookings to the booking's end.
            if (!addSale)
            {
                if (endDateMetadata.Value.HasValue)
                {
                    value = endDateMetadata.Value;
                }
                else if (isDirectBooking)
                {
                    // AddYears(1) on today keeps the day and month, so the default lands one
                    // calendar year ahead; a Feb 29 today becomes Feb 28.
                    value = DateTime.Today.AddYears(1);
                }
                else
                {
                    // selectedBooking is dereferenced without a null check, so for a non-direct
                    // edit with no stored value a booking must be selected.
                    value = selectedBooking.EndDate;
                }

                // While editing, bounds always come from metadata, whichever of the three value
                // sources was used.
                minValue = endDateMetadata.MinValue;
                maxValue = endDateMetadata.MaxValue;
            }
            else if (isDirectBooking)
            {
                // A new direct sale defaults to one year from today with no upper bound.
                value = DateTime.Today.AddYears(1);
                minValue = DateTime.Today;
                maxValue = null;
            }
            else
            {
                // For a sale on an existing booking, the end date may range over the booking's
                // whole period and starts at its end.
                value = selectedBooking.EndDate;
                minValue = selectedBooking.StartDate;
                maxValue = selectedBooking.EndDate;
            }

            // The field is marked dirty from the start, as are the other date fields built here.
            var endDateField = new BusinessRuleField<DateTime?>
            {
                Value = value,
                IsDirty = true,
                IsEditable = endDateMetadata.IsEditable,
                IsVisible = endDateMetadata.IsVisible
            };

            if (endDateMetadata.IsRequired)
            {
                endDateField.AddRule(new RequiredValidationRule<DateTime?>
                {
                    ValidationMessage = "End date is required"
                });
            }

            if (minValue.HasValue)
            {
                endDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue,
                    ValidationMessage = "Minimum date is " + minValue?.ToString(dateFormatSource.GetFormat())
                });
            }

            if (maxValue.HasValue)
            {
                endDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue,
                    ValidationMessage = "Maximum date is " + maxValue?.ToString(dateFormatSource.GetFormat())
                });
            }

            return endDateField;
        }

        /// <summary>
        /// Builds the long-term end date purely from metadata: with no stored value it starts at
        /// MaxValue, which satisfies the max rule; if both are null the field starts empty.
        /// </summary>
        public static BusinessRuleField<DateTime?> CreateEndDateFieldLongTerm(BusinessRules<DateTime?> endDateMetadata, IFormatSource dateFormatSource)
        {
            if (endDateMetadata == null)
            {
                return null;
            }

            // Both bounds are taken as given; each adds its rule only when present.
            DateTime? minValue = endDateMetadata.MinValue;
            DateTime? maxValue = endDateMetadata.MaxValue;

            var endDateField = new BusinessRuleField<DateTime?>
            {
                Value = endDateMetadata.Value ?? endDateMetadata.MaxValue,
                IsDirty = true,
                IsEditable = endDateMetadata.IsEditable,
                IsVisible = endDateMetadata.IsVisible
            };

            if (endDateMetadata.IsRequired)
            {
                endDateField.AddRule(new RequiredValidationRule<DateTime?>
                {
                    ValidationMessage = "End date is required"
                });
            }

            if (minValue.HasValue)
            {
                endDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue,
                    ValidationMessage = "Minimum date is " + minValue?.ToString(dateFormatSource.GetFormat())
                });
            }

            if (maxValue.HasValue)
            {
                endDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue,
                    ValidationMessage = "Maximum date is " + maxValue?.ToString(dateFormatSource.GetFormat())
                });
            }

            return endDateField;
        }

        /// <summary>
        /// Turns a comma-separated string into a list field, e.g. "101,,102" becomes ["101","102"]
        /// because empty entries are dropped; a null value gives an empty list. Entries are not
        /// trimmed, so " 102" keeps its space and counts toward its length.
        /// </summary>
        public static BusinessRuleCollectionField<string> CreateTelephoneExtensionsField(BusinessRules<string> telephoneExtensionsMetadata,
            ITranslator translator)
        {
            if (telephoneExtensionsMetadata == null)
            {
                return null;
            }

            var telephoneExtensionsField = new BusinessRuleCollectionField<string>
            {
                Value = telephoneExtensionsMetadata.Value?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?.ToList() ?? new List<string>(),
                IsDirty = true,
                IsEditable = telephoneExtensionsMetadata.IsEditable,
                IsVisible = telephoneExtensionsMetadata.IsVisible
            };

            // MinCount of 1 means a required field fails while the list is empty.
            if (telephoneExtensionsMetadata.IsRequired)
            {
                telephoneExtensionsField.AddRule(new CollectionCountValidationRule<string>
                {
                    MinCount = 1,
                    ValidationMessage = translator.Translate("TelephoneExtensionRequiredMessage")
                });
            }

            // The length rule is added only when both bounds are set; with just one of them the
            // entries have no length check at all.
            if (telephoneExtensionsMetadata.MinLength.HasValue && telephoneExtensionsMetadata.MaxLength.HasValue)
            {
                // Length and distinct rules are added as dependency-object rules, unlike the count
                // rule, which uses AddRule.
                telephoneExtensionsField.AddDependencyObjectRule(new CollectionStringLengthValidationRule
                {
                    MinLength = telephoneExtensionsMetadata.MinLength,
                    MaxLength = telephoneExtensionsMetadata.MaxLength,
                    ValidationMessage = string.Format(translator.Translate("TelephoneNumberLengthMessage"),
                        telephoneExtensionsMetadata.MinLength, telephoneExtensionsMetadata.MaxLength)
                });
            }

            // Duplicate entries are caught only when the metadata asks for distinct values.
            if (telephoneExtensionsMetadata.IsDistinct)
            {
                telephoneExtensionsField.AddDependencyObjectRule(new CollectionDistinctValidationRule<string>
                {
                    ValidationMessage = translator.Translate("TelephoneExtensionNoDuplicateMessage")
                });
            }

            return telephoneExtensionsField;
        }

        /// <summary>
        /// Builds a non-nullable flag field: a null metadata value becomes false, and IsRequired is
        /// ignored since no rules are added.
        /// </summary>
        public static BusinessRuleField<bool> CreateMonthToMonthField(BusinessRules<bool?> monthToMonthMetadata)
        {
            if (monthToMonthMetadata == null)
            {
                return null;
            }

            var monthToMonthField = new BusinessRuleField<bool>
            {
                Value = monthToMonthMetadata.Value ?? false,
                IsEditable = monthToMonthMetadata.IsEditable,
                IsVisible = monthToMonthMetadata.IsVisible
            };

            return monthToMonthField;
        }

        /// <summary>
        /// Builds a rule-free last-billed date field; it reads EditValue and falls back to
        /// DefaultValue, and never reads Value.
        /// </summary>
        public static BusinessRuleField<DateTime?> CreateLastBilledDateField(BusinessRules<DateTime?> lastBillMetadata)
        {
            if (lastBillMetadata == null)
            {
                return null;
            }

            var lastBilledDateField = new BusinessRuleField<DateTime?>
            {
                Value = lastBillMetadata.EditValue != null ? lastBillMetadata.EditValue : lastBillMetadata.DefaultValue,
                IsEditable = lastBillMetadata.IsEditable,
                IsVisible = lastBillMetadata.IsVisible
            };

            return lastBilledDateField;
        }

        /// <summary>
        /// Builds the quantity field: a null value becomes 0 before RoundValue(0) is applied, and
        /// one range rule is added with the metadata's bounds.
        /// </summary>
        public static BusinessRuleField<double?> CreateQuantityField(BusinessRules<double?> quantityMetadata, string quantityValidationMessage = null)
        {
            if (quantityMetadata == null)
            {
                return null;
            }

            var quantityField = new BusinessRuleField<double?>
            {
                Value = (quantityMetadata.Value ?? 0).RoundValue(0),
                IsEditable = quantityMetadata.IsEditable,
                IsVisible = quantityMetadata.IsVisible
            };

            // These bounds go to BetweenValidationRule, not CompareToValidationRule, so one rule
            // covers both sides and carries one message.
            var minValue = quantityMetadata.MinValue;
            var maxValue = quantityMetadata.MaxValue;
            // With a null bound the default message shows an empty place, as in "between 1 - ".
            var defaultValidationMessage = string.Format("Quantity should be between {0} - {1}", minValue, maxValue);

            // The range rule is always added here, even when both bounds are null.
            quantityField.AddRule(new BetweenValidationRule<double?>
            {
                Min = minValue,
                Max = maxValue,
                ValidationMessage = !string.IsNullOrEmpty(quantityValidationMessage) ? quantityValidationMessage : defaultValidationMessage
            });

            return quantityField;
        }

        /// <summary>
        /// Builds the end time from EditValue, not Value, and adds one range rule whose message
        /// shows both bounds in the TimeSpan format from dateTimeFormatSource; no required rule is
        /// added.
        /// </summary>
        public static BusinessRuleField<TimeSpan?> CreateEndTimeField(BusinessRules<TimeSpan?> endTimeMetadata, IFormatSource dateTimeFormatSource,
            ITranslator translator)
        {
            if (endTimeMetadata == null)
            {
                return null;
            }

            var endTimeField = new BusinessRuleField<TimeSpan?>
            {
                Value = endTimeMetadata.EditValue,
                IsEditable = endTimeMetadata.IsEditable,
                IsVisible = endTimeMetadata.IsVisible
            };

            var minValue = endTimeMetadata.MinValue;
            var maxValue = endTimeMetadata.MaxValue;
            // MinValue and MaxValue are read through .Value, so both must be set before this field
            // is built.
            var validationMessage = translator.Translate("EndTimeBetween") + " " +
                                    minValue.Value.ToString(dateTimeFormatSource.GetFormat(DateTimeFormats.TimeSpan)) +
                                    " - " + maxValue.Value.ToString(dateTimeFormatSource.GetFormat(DateTimeFormats.TimeSpan));

            endTimeField.AddRule(new BetweenValidationRule<TimeSpan?>
            {
                Min = minValue,
                Max = maxValue,
                ValidationMessage = validationMessage
            });

            return endTimeField;
        }

        /// <summary>
        /// This overload starts from EditValue and adds an always-present range rule with a fixed
        /// message; unlike the booking-based overload it does not mark the field dirty.
        /// </summary>
        public static BusinessRuleField<TimeSpan?> CreateStartTimeField(BusinessRules<TimeSpan?> startTimeMetadata,
            IFormatSource dateTimeFormatSource, ITranslator translator)
        {
            if (startTimeMetadata == null)
            {
                return null;
            }

            var startTimeField = new BusinessRuleField<TimeSpan?>
            {
                Value = startTimeMetadata.EditValue ?? default(TimeSpan?),
                IsEditable = startTimeMetadata.IsEditable,
                IsVisible = startTimeMetadata.IsVisible
            };

            // The start time range is always checked, with one fixed translated message whatever
            // the bounds are.
            startTimeField.AddRule(new BetweenValidationRule<TimeSpan?>
            {
                Min = startTimeMetadata.MinValue,
                Max = startTimeMetadata.MaxValue,
                ValidationMessage = translator.Translate("ExceedBookingStartTimeMessage")
            });

            return startTimeField;
        }

        /// <summary>
        /// This overload fills the start time from the stored Value or the booking and adds
        /// separate min and max compare rules, each only when that bound is set.
        /// </summary>
        public static BusinessRuleField<TimeSpan?> CreateStartTimeField(BusinessRules<TimeSpan?> totalPriceMetadata, bool isDirectBooking,
            bool isShortBooking, RelationshipBooking selectedBooking)
        {
            if (totalPriceMetadata == null)
            {
                return null;
            }

            // A stored value wins; otherwise a non-direct short booking takes the booking's start
            // time, and every other case leaves the field empty.
            var value = totalPriceMetadata.Value != null
                ? totalPriceMetadata.Value
                : !isDirectBooking && isShortBooking ? selectedBooking.StartDate.TimeOfDay : default(TimeSpan?);

            var startTimeField = new BusinessRuleField<TimeSpan?>
            {
                Value = value,
                IsDirty = true,
                IsEditable = totalPriceMetadata.IsEditable,
                IsVisible = totalPriceMetadata.IsVisible
            };

            var minValue = totalPriceMetadata.MinValue;
            var maxValue = totalPriceMetadata.MaxValue;

            // Messages use TimeSpan's default text, so a minimum of 8 h 30 min reads "Minimum time
            // is 08:30:00", not the screen's time format.
            if (minValue != null)
            {
                startTimeField.AddRule(new CompareToValidationRule<TimeSpan?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue,
                    ValidationMessage = "Minimum time is " + minValue.ToString()
                });
            }

            if (maxValue != null)
            {
                startTimeField.AddRule(new CompareToValidationRule<TimeSpan?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue,
                    ValidationMessage = "Maximum time is " + maxValue.ToString()
                });
            }

            return startTimeField;
        }

        /// <summary>
        /// Builds a unit price field: the value is rounded with formatPrice digits via RoundValue,
        /// null becomes zero, and min, max and optional non-zero rules are added in that order.
        /// </summary>
        public static BusinessRuleField<decimal> CreateUnitPriceField(BusinessRules<decimal?> unitPriceMetadata,
            int formatPrice, bool zeroValidation)
        {
            if (unitPriceMetadata == null)
            {
                return null;
            }

            // Formatting keeps the metadata's format string, which also drives message rounding
            // below.
            var totalPriceField = new BusinessRuleField<decimal>
            {
                Value = unitPriceMetadata.Value?.RoundValue(formatPrice) ?? decimal.Zero,
                Formatting = unitPriceMetadata.FormatValue,
                IsDirty = true,
                IsEditable = unitPriceMetadata.IsEditable,
                IsVisible = unitPriceMetadata.IsVisible
            };

            // The decimal count comes from the format string, not from formatPrice, so the message
            // bounds can round differently from the stored value.
            var numberOfDecimals = CalculateNumberOfDecimals(totalPriceField.Formatting);
            var minValue = unitPriceMetadata.MinValue;
            var maxValue = unitPriceMetadata.MaxValue;

            // Message rounding uses decimal Math.Round, which rounds halves to even: with format
            // "0.00" a minimum of 1.005 is shown as 1.00 while the rule still compares against
            // 1.005.
            if (minValue.HasValue)
            {
                totalPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue.Value,
                    ValidationMessage = $"Unit price must be greater than {Math.Round(minValue.Value, numberOfDecimals)}"
                });
            }

            if (maxValue.HasValue)
            {
                totalPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue.Value,
                    ValidationMessage = $"Unit price must be lower than {Math.Round(maxValue.Value, numberOfDecimals)}"
                });
            }

            // With a format of "0." the decimal count is 0, so the message's 0.01 rounds to 0 and
            // reads "greater than 0".
            if (zeroValidation)
            {
                // The NotEqual rule rejects only an exact zero; negative prices are limited only
                // by the minimum rule, if there is one.
                totalPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.NotEqualTo,
                    ValueToCompare = decimal.Zero,
                    ValidationMessage = $"Unit price must be greater than {Math.Round(new decimal(.01), numberOfDecimals)}"
                });
            }

            return totalPriceField;
        }

        /// <summary>
        /// Builds a read-only display string for credit: the currency symbol, one space, then the
        /// amount after RoundValue with formatPrice digits, or zero when null; no rules are
        /// attached.
        /// </summary>
        public static BusinessRuleField<string> CreateCreditPriceField(BusinessRules<decimal?> creditPriceMetadata, int formatPrice,
            string currencySymbol)
        {
            if (creditPriceMetadata == null)
            {
                return null;
            }

            var creditPriceField = new BusinessRuleField<string>
            {
                Value = $"{currencySymbol} {creditPriceMetadata.Value?.RoundValue(formatPrice) ?? decimal.Zero}",
                Formatting = creditPriceMetadata.FormatValue,
                IsEditable = creditPriceMetadata.IsEditable,
                IsVisible = creditPriceMetadata.IsVisible
            };

            return creditPriceField;
        }

        /// <summary>
        /// Builds the editable credit amount: value rounded like the unit price, then max, min and
        /// optional non-zero rules.
        /// </summary>
        public static BusinessRuleField<decimal> CreateCreditPriceField(BusinessRules<decimal?> creditPriceMetadata, int formatPrice, bool zeroValidation)
        {
            if (creditPriceMetadata == null)
            {
                return null;
            }

            var creditPriceField = new BusinessRuleField<decimal>
            {
                Value = creditPriceMetadata.Value?.RoundValue(formatPrice) ?? decimal.Zero,
                Formatting = creditPriceMetadata.FormatValue,
                IsEditable = creditPriceMetadata.IsEditable,
                IsVisible = creditPriceMetadata.IsVisible
            };

            var numberOfDecimals = CalculateNumberOfDecimals(creditPriceField.Formatting);
            var maxValue = creditPriceMetadata.MaxValue;
            var minValue = creditPriceMetadata.MinValue;

            // Max is added before min here; both are independent rules on the same value.
            if (maxValue.HasValue)
            {
                // The max message is fixed text with no number in it, unlike the min message,
                // which shows the rounded bound.
                creditPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue.Value,
                    ValidationMessage = "Credit amount must be less than remaining amount"
                });
            }

            if (minValue.HasValue)
            {
                creditPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue.Value,
                    ValidationMessage = $"Credit amount must be greater than {Math.Round(minValue.Value, numberOfDecimals)}"
                });
            }

            // Only an exact zero is rejected; any negative amount passes unless the minimum rule
            // catches it.
            if (zeroValidation)
            {
                creditPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.NotEqualTo,
                    ValueToCompare = decimal.Zero,
                    ValidationMessage = $"Total price must be greater than {Math.Round(new decimal(.01), numberOfDecimals)}"
                });
            }

            return creditPriceField;
        }

        /// <summary>
        /// Builds the total price field with only an optional non-zero rule; the metadata's
        /// MinValue and MaxValue are not read. HasDiscount is copied only in this factory.
        /// </summary>
        public static BusinessRuleField<decimal> CreateTotalPriceField(BusinessRules<decimal?> totalPriceMetadata, int formatPrice, bool zeroValidation)
        {
            if (totalPriceMetadata == null)
            {
                return null;
            }

            var totalPriceField = new BusinessRuleField<decimal>
            {
                Value = totalPriceMetadata.Value?.RoundValue(formatPrice) ?? decimal.Zero,
                Formatting = totalPriceMetadata.FormatValue,
                HasDiscount = totalPriceMetadata.HasDiscount,
                IsEditable = totalPriceMetadata.IsEditable,
                IsVisible = totalPriceMetadata.IsVisible
            };

            // Decimal count is needed only for the non-zero message, e.g. format "0.000" gives 3
            // and the message shows 0.010.
            var numberOfDecimals = CalculateNumberOfDecimals(totalPriceField.Formatting);

            if (zeroValidation)
            {
                totalPriceField.AddRule(new CompareToValidationRule<decimal>
                {
                    Operation = Operation.NotEqualTo,
                    ValueToCompare = decimal.Zero,
                    ValidationMessage = $"Total price must be greater than {Math.Round(new decimal(.01), numberOfDecimals)}"
                });
            }

            return totalPriceField;
        }

        /// <summary>
        /// Builds the parking start date from the booking's event metadata; unlike the parking end
        /// date, the value is kept as stored, not moved to the month's end, and no LocalValidation
        /// or pair rule is set.
        /// </summary>
        internal static BusinessRuleField<DateTime?> CreateStartDateFieldParking(bool addSale,
           RelationshipBooking selectedBooking, IFormatSource dateFormatSource)
        {
            // Parking start date, like parking end date, is read from the booking's OnSelect event
            // named "StartDate".
            var startDateDto = selectedBooking?.Events?.OnSelect?.FirstOrDefault(f => f?.Name == "StartDate");
            // The second argument is true only when not adding a sale, the same as for the parking
            // end date.
            var startDateMetadata = BusinessRules<DateTime?>.FromDto(startDateDto, !addSale);

            if (startDateMetadata == null)
            {
                return null;
            }

            DateTime? minValue = null;
            DateTime? maxValue = null;

            minValue = startDateMetadata.MinValue;
            maxValue = startDateMetadata.MaxValue;

            // Value may be null here; with IsRequired set the required rule then fails until a
            // date is chosen.
            var startDateField = new BusinessRuleField<DateTime?>
            {
                Value = startDateMetadata.Value,
                IsDirty = true,
                IsEditable = startDateMetadata.IsEditable,
                IsVisible = startDateMetadata.IsVisible
            };

            if (startDateMetadata.IsRequired)
            {
                startDateField.AddRule(new RequiredValidationRule<DateTime?>
                {
                    ValidationMessage = "Start date is required"
                });
            }

            if (minValue.HasValue)
            {
                startDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue,
                    ValidationMessage = $"Minimum date is {minValue?.ToString(dateFormatSource.GetFormat())}"
                });
            }

            if (maxValue.HasValue)
            {
                startDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue,
                    ValidationMessage = $"Maximum date is {maxValue?.ToString(dateFormatSource.GetFormat())}"
                });
            }

            return startDateField;
        }

        /// <summary>
        /// Gives the decimal count used to round numbers in price messages, so they match the
        /// field's display format; a format ending in a dot, such as "0.", gives 0.
        /// </summary>
        private static int CalculateNumberOfDecimals(string formatting)
        {
            if (string.IsNullOrEmpty(formatting) || !formatting.Contains("."))
            {
                return 2;
            }

            // Counts the characters after the first dot, so "0.000" gives 3 and "0.00.0" gives 2;
            // a format with no dot, or null or empty, gives 2 by default.
            var strings = formatting.Split('.')[1];
            return strings.Length;
        }

        /// <summary>
        /// Used only by the parking end date; the time of day is dropped since the new DateTime is
        /// built from year, month and day alone.
        /// </summary>
        private static DateTime GetLastDayOfMonth(DateTime dateTime)
        {
            // Keeps year and month and moves to that month's last day, so a date in April becomes
            // April 30 and one in February 2024 becomes February 29.
            return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
        }

        /// <summary>
        /// Shared by the one-off and recurrent start dates; callers pick value and bounds, and a
        /// null bound adds no rule.
        /// </summary>
        private static BusinessRuleField<DateTime?> CreateStartDateInternal(BusinessRules<DateTime?> startDateMetadata, DateTime? value,
            DateTime? minValue,
            DateTime? maxValue, IFormatSource dateFormatSource)
        {
            // The field is always marked dirty and its flags come from the metadata, while value
            // and bounds are the caller's choice; rules are added in the order required, minimum,
            // maximum.
            var startDateField = new BusinessRuleField<DateTime?>
            {
                Value = value,
                IsDirty = true,
                IsEditable = startDateMetadata.IsEditable,
                IsVisible = startDateMetadata.IsVisible
            };

            // IsRequired is read from the start date metadata even when value and bounds came from
            // the booking or today.
            if (startDateMetadata.IsRequired)
            {
                startDateField.AddRule(new RequiredValidationRule<DateTime?>
                {
                    ValidationMessage = "Start date is required"
                });
            }

            // Min and max are both inclusive, so a bound equal to the value passes.
            if (minValue.HasValue)
            {
                startDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.MoreOrEqualThan,
                    ValueToCompare = minValue,
                    ValidationMessage = "Minimum date is " + minValue?.ToString(dateFormatSource.GetFormat())
                });
            }

            if (maxValue.HasValue)
            {
                startDateField.AddRule(new CompareToValidationRule<DateTime?>
                {
                    Operation = Operation.LessOrEqualThan,
                    ValueToCompare = maxValue,
                    ValidationMessage = "Maximum date is " + maxValue?.ToString(dateFormatSource.GetFormat())
                });
            }

            return startDateField;
        }
    }
}
