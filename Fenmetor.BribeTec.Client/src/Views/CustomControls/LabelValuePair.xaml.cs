/*
 * A Xamarin.Forms content view that exposes two bindable string properties, Title and Label. Both
 * default to an empty string and bind two-way by default. Each property's change callback writes
 * the new string back onto the same view through the matching property setter.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    public class LabelValuePair : ContentView
    {
        /// <summary>
        /// Bindings to Title are two-way unless the binding sets its own mode.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(LabelValuePair), string.Empty,
                BindingMode.TwoWay, propertyChanged: OnTitlePropertyChanged);

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelValuePair), string.Empty,
                BindingMode.TwoWay, propertyChanged: OnLabelPropertyChanged);

        public string Label
        {
            get => (string) GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        static void OnTitlePropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            // Null or non-string new values are skipped, and == here compares object references,
            // not string contents.
            if (oldValue == newValue || !(newValue is string text)) return;

            if (bindableObject is LabelValuePair customLabel)
                customLabel.Title = text;
        }

        static void OnLabelPropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (oldValue == newValue || !(newValue is string text)) return;

            // The value is written back only when the sender is a LabelValuePair.
            if (bindableObject is LabelValuePair label)
                label.Label = text;
        }
    }
}
