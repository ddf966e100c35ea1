/*
 * Passed to BusinessRuleField.ValueChanging; a handler sets StopValueChanging to cancel the
 * assignment of NewValue.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class ValueChangingEventArgs<T>
    {
        public T NewValue { get; set; }

        public bool StopValueChanging { get; set; } = false;
    }
}
