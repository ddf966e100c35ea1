/*
 * Event data for ValueChanging, whose NewValue is settable so a handler can replace the value that
 * BreFieldPropertyBase then stores.
 */
using System;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class ValueChangingEventArgs<T> : EventArgs
    {
        public ValueChangingEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }
        public T NewValue { get; set; }
    }
}
