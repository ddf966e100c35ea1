/*
 * Defines a flyout page exposing a bindable drawer width that bindings can both read and write.
 */
namespace Fenmetor.BribeTec.Client.Navigation
{
    using Xamarin.Forms;

    public class PrimaryNavigationHost : FlyoutPage
    {
        /// <summary>
        /// Defaults to zero and binds two-way unless a binding specifies another mode.
        /// </summary>
        public static readonly BindableProperty DrawerWidthProperty = BindableProperty.Create(nameof(DrawerWidth), typeof(int?), typeof(PrimaryNavigationHost), 0, BindingMode.TwoWay);

        public int DrawerWidth
        {
            get => (int)GetValue(DrawerWidthProperty);

            set => SetValue(DrawerWidthProperty, value);
        }
    }
}
