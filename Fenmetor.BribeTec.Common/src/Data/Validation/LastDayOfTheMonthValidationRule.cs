using System;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks that a date falls on the last day of its month. A missing date passes.
    /// </summary>
    public class LastDayOfTheMonthValidationRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        public bool Validate(T value)
        {
            if (!(value is DateTime date))
            {
                return value == null;
            }

            return date.Day == DateTime.DaysInMonth(date.Year, date.Month);
        }
    }
}
