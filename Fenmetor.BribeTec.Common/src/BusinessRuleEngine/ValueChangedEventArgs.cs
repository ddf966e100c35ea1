/*
 * Event data for ValueChanged, holding the previous value and the value actually stored after any
 * ValueChanging handler adjusted it.
 */
using System;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }
        public T NewValue { get; }
    }
}
