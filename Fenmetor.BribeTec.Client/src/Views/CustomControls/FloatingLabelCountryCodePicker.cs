using System.Collections.Generic;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// The field of the country code picker. It shows Text (the chosen dialling code or name) as
    /// its only item and Placeholder as its title; choosing happens in the popup list the
    /// CountryCodePicker opens when this field reports focus.
    /// </summary>
    public class FloatingLabelCountryCodePicker : FloatingLabelCustomPicker
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(FloatingLabelCountryCodePicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((FloatingLabelCountryCodePicker)bindable).ShowText((string)newValue));

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FloatingLabelCountryCodePicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((FloatingLabelCountryCodePicker)bindable).Title = (string)newValue);

        public FloatingLabelCountryCodePicker()
        {
            // Focus of the native field is mirrored into the bindable IsFocused, which the
            // country code picker watches to open its list.
            Focused += (sender, args) => IsFocused = true;
            Unfocused += (sender, args) => IsFocused = false;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        private void ShowText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                SelectedIndex = -1;
                ItemsSource = null;
                return;
            }

            ItemsSource = new List<string> { text };
            SelectedIndex = 0;
        }
    }
}
