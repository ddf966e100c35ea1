using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A picker with a placeholder colour: while nothing is selected its title is drawn in
    /// PlaceholderColor.
    /// </summary>
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(CustomPicker), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomPicker)bindable).TitleColor = (Color)newValue);

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }
    }
}
