/*
 * Non-generic base of the counters: it holds the keyboard-related bindable properties and declares
 * the step and edit-mode operations without a type argument, so code can drive any counter through
 * this type.
 */
using Fenmetor.BribeTec.Client.Core.Helpers;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Counter
{
    public abstract class ValidatableBaseCounter : ContentView
    {
	    /// <summary>
	    /// Defaults to true; changes reach the subclass through the static callback, which is not
	    /// raised for this default.
	    /// </summary>
	    public static readonly BindableProperty IsEditableByKeyboardProperty = BindableProperty.Create(nameof(IsEditableByKeyboard), typeof(bool), typeof(ValidatableCounterView), true, BindingMode.OneWay, null, OnIsEditableByKeyboardChanged);
	    /// <summary>
	    /// Numeric and BigDecimal are only defaults; this class stores the keyboard choices but
	    /// does not apply them itself.
	    /// </summary>
	    public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(ValidatableBaseCounter), Keyboard.Numeric, BindingMode.OneWay);
		public static readonly BindableProperty ExtendedKeyboardProperty = BindableProperty.Create(nameof(FloatingLabelEntry.ExtendedKeyboard), typeof(ExtendedKeyboard), typeof(FloatingLabelEntry), ExtendedKeyboard.BigDecimal, BindingMode.OneWay);

	    public bool IsEditableByKeyboard
	    {
		    get => (bool)GetValue(IsEditableByKeyboardProperty);
		    set => SetValue(IsEditableByKeyboardProperty, value);
	    }

	    /// <see cref="IsEditableByKeyboard"/>
	    public Keyboard Keyboard
	    {
		    get => (Keyboard)GetValue(KeyboardProperty);
		    set => SetValue(KeyboardProperty, value);
	    }
	    
	    /// <see cref="IsEditableByKeyboard"/>
	    public ExtendedKeyboard ExtendedKeyboard
	    {
		    get => (ExtendedKeyboard)GetValue(ExtendedKeyboardProperty);
		    set => SetValue(ExtendedKeyboardProperty, value);
	    }

	    /// <summary>
	    /// Forwards the new flag to the instance override; newValue is a bool because the property
	    /// is registered with that type.
	    /// </summary>
	    private static void OnIsEditableByKeyboardChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ValidatableBaseCounter).OnIsEditableByKeyboardChanged((bool) newValue);
		}

	    /// <summary>
	    /// protected internal lets code in the same assembly trigger a step, while only subclasses
	    /// implement it.
	    /// </summary>
	    protected internal abstract void TryIncreaseValue();

	    protected internal abstract void TryDecreaseValue();

	    protected abstract void OnIsEditableByKeyboardChanged(bool isEditableByKeyboard);
    }
}
