using System;

namespace Fenmetor.BribeTec.Client.Helpers.Core
{
    /// <summary>
    /// Raised when a centre's calendar marks every weekday as weekend, so no working day exists.
    /// </summary>
    public class InvalidCalendarWeekdaysException : Exception
    {
        public InvalidCalendarWeekdaysException(string message) : base(message)
        {
        }
    }
}
