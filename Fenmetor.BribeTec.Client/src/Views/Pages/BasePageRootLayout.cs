using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    /// <summary>
    /// The root grid of a page. While the page is busy it takes no input, so nothing is tapped
    /// twice during a load or a submit.
    /// </summary>
    public class BasePageRootLayout : Grid
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BasePageRootLayout), false,
                propertyChanged: (bindable, oldValue, newValue) => ((BasePageRootLayout)bindable).InputTransparent = (bool)newValue);

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
    }
}
