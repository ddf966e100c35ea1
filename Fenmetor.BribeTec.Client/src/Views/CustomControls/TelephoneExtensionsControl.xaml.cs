/*
 * Lets the user build a list of telephone extensions. Typed text is held in PendingExtension; when
 * the entry loses focus, that text is appended to ItemsSource if the bound validation command
 * allows it. RemoveExtensionCommand filters a value back out. Both paths replace ItemsSource with
 * a new deferred LINQ sequence instead of changing it in place. ErrorMessage shows the first entry
 * of Errors and is re-raised whenever Errors changes.
 */
using Fenmetor.BribeTec.Client.Views.CustomControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelephoneExtensionsControl : ContentView
    {
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TelephoneExtensionsControl), null, BindingMode.OneWay);
        public static readonly BindableProperty InnerContainerBackgroundColorProperty = BindableProperty.Create(nameof(InnerContainerBackgroundColor), typeof(Color), typeof(TelephoneExtensionsControl), default(Color), BindingMode.OneWay);
        public static readonly BindableProperty ErrorsProperty = BindableProperty.Create(nameof(Errors), typeof(IEnumerable<string>), typeof(TelephoneExtensionsControl), new List<string>(), BindingMode.OneWay);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<string>), typeof(TelephoneExtensionsControl), null, BindingMode.OneWay);
        public static readonly BindableProperty AddExtensionValidationCommandProperty = BindableProperty.Create(nameof(AddExtensionValidationCommand), typeof(ICommand), typeof(TelephoneExtensionsControl), null, BindingMode.OneWay);
        /// <summary>
        /// Backing field for a plain property, not a bindable one. Change notification comes from
        /// the setter's own OnPropertyChanged call.
        /// </summary>
        private string _pendingExtension;

        public TelephoneExtensionsControl()
        {
            // Created before InitializeComponent, so the command already exists while the compiled
            // XAML is built.
            RemoveExtensionCommand = new Command<string>(extensionToRemove => ExecuteRemoveExtensionCommand(extensionToRemove));
            InitializeComponent();
        }

        /// <summary>
        /// Gives null when Errors is null or empty.
        /// </summary>
        public string ErrorMessage => Errors?.FirstOrDefault();
        public ICommand AddExtensionValidationCommand
        {
            get => (ICommand)GetValue(AddExtensionValidationCommandProperty);
            set => SetValue(AddExtensionValidationCommandProperty, value);
        }

        public Command<string> RemoveExtensionCommand { get; }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Color InnerContainerBackgroundColor
        {
            get => (Color)GetValue(InnerContainerBackgroundColorProperty);
            set => SetValue(InnerContainerBackgroundColorProperty, value);
        }
        public IEnumerable<string> ItemsSource
        {
            get => (IEnumerable<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string PendingExtension
        {
            get => _pendingExtension;
            set
            {
                // Skips notification when nothing changed, for example when an empty string is
                // assigned twice.
                if (_pendingExtension == value)
                {
                    return;
                }

                _pendingExtension = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<string> Errors
        {
            get => (IEnumerable<string>)GetValue(ErrorsProperty);
            set => SetValue(ErrorsProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // SetValue on ErrorsProperty arrives here with the name "Errors", so ErrorMessage is
            // re-announced each time the error list is replaced.
            if (propertyName == nameof(Errors))
            {
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        void ExecuteRemoveExtensionCommand(string extensionToRemove)
        {
            // A disabled control ignores remove requests.
            if (!IsEnabled)
            {
                return;
            }

            // Drops every equal entry, so ["12","34","12"] with "12" becomes ["34"].
            ItemsSource = ItemsSource.Where(x => x != extensionToRemove);
        }

        void TextEntry_Unfocused(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(PendingExtension))
            {
                return;
            }

            // The command is only asked CanExecute and is never executed. A null command yields
            // null, which is not true, so nothing is added.
            if (AddExtensionValidationCommand?.CanExecute(PendingExtension) != true)
            {
                return;
            }

            // Appends at the end, so ["12"] with pending "34" becomes ["12","34"]; the entry is
            // then cleared for the next value.
            ItemsSource = ItemsSource.Concat(new[] { PendingExtension });
            PendingExtension = string.Empty;
        }
    }
}
