/*
 * Declares a Xamarin.Forms view with three bindable properties (a string list, a removable flag
 * and a remove command) that a page can set through bindings; the constructor loads the compiled
 * XAML layout.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelephoneExtensionsWrapView : ContentView
    {
        #region Properties

        /// <summary>
        /// The default is one empty list created in the static initializer, so every instance
        /// without its own value reads that same object. OneWay means values flow from the binding
        /// source into the view only.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable<string>),
                typeof(TelephoneExtensionsWrapView),
                new List<string>(),
                BindingMode.OneWay
            );

        public IEnumerable<string> ItemsSource
        {
            get { return (IEnumerable<string>) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so removal stays off until a binding or setter turns it on.
        /// </summary>
        public static readonly BindableProperty IsRemovableProperty =
            BindableProperty.Create(
                nameof(IsRemovable),
                typeof(bool),
                typeof(TelephoneExtensionsWrapView),
                false,
                BindingMode.OneWay
            );

        public bool IsRemovable
        {
            get { return (bool) GetValue(IsRemovableProperty); }
            set { SetValue(IsRemovableProperty, value); }
        }

        /// <summary>
        /// There is no default command, so the getter returns null until one is bound.
        /// </summary>
        public static readonly BindableProperty RemoveExtensionCommandProperty =
            BindableProperty.Create(
                nameof(RemoveExtensionCommand),
                typeof(Command<string>),
                typeof(TelephoneExtensionsWrapView),
                null,
                BindingMode.OneWay
            );

        public Command<string> RemoveExtensionCommand
        {
            get { return (Command<string>) GetValue(RemoveExtensionCommandProperty); }
            set { SetValue(RemoveExtensionCommandProperty, value); }
        }

        #endregion Properties

        #region Constructor

        public TelephoneExtensionsWrapView()
        {
            // Builds the view's content from the compiled XAML.
            InitializeComponent();
        }

        #endregion /Constructor
    }
}
