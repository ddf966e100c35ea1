using Xamarin.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// Floating Label Base Picker.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FloatingLabelCustomPicker : FloatingLabelPicker
    {
        /// <summary>
        /// Bindable property for IsFocused
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty =
            BindableProperty.Create("IsFocused", typeof(bool), typeof(FloatingLabelCustomPicker),
                                    false, BindingMode.OneWay);

        /// <summary>
        /// Gets or sets IsFocused
        /// </summary>
        public bool IsFocused
        {
            // Backed by the bindable property rather than a field, so this reads false until
            // something sets or binds it.
            get { return (bool)GetValue(IsFocusedProperty); }
            // With the default OneWay mode, a binding copies its source value in; values set here
            // never flow back to the source.
            set { SetValue(IsFocusedProperty, value); }
        }
    }
}
