/*
 * Shows the chosen country as an image plus either its dialing code or its name, and lets the user
 * pick another country from a popup page. The constructor gets the popup and its
 * CountryCodeViewModel through the Autofac container. It then connects the popup's closing and the
 * view model's property changes back to this control, and passes the view model's country list out
 * through CountryItems. Focusing the entry or tapping it opens the popup. When the popup closes,
 * the view model's selection is copied into SelectedItem, whose setter raises notifications for
 * Image and DisplayText. An error label fades in or out depending on whether Errors has any
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Fenmetor.BribeTec.Client.Converters;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryCodePicker : ContentView
    {
        /// <summary>
        /// Created once in the constructor. It stays null when AppContainer.Container is null, and
        /// then ViewModel and CountryItems are null too.
        /// </summary>
        private CountryCodePopUp _countryCodePickerPopup;
        public static readonly BindableProperty ErrorsProperty = BindableProperty.Create(nameof(Errors), typeof(List<string>), typeof(CountryCodePicker), new List<string>(), BindingMode.OneWay, propertyChanged: OnErrorsChanged);
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(CountryCodePicker), true, BindingMode.OneWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CountryCodePicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(Country), typeof(CountryCodePicker), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);
        /// <summary>
        /// OneWayToSource: the control pushes the popup's list out to the bound source instead of
        /// receiving a list.
        /// </summary>
        public static readonly BindableProperty CountryItemsProperty = BindableProperty.Create(nameof(CountryItems), typeof(ObservableCollection<Country>), typeof(CountryCodePicker), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty DisplayModeProperty = BindableProperty.Create(nameof(DisplayMode), typeof(string), typeof(CountryCodePicker), "DialingCode", BindingMode.TwoWay);
        /// <summary>
        /// Sends changes made through the bindable property, such as from a binding, into the
        /// SelectedItem setter, so the view model and the Image/DisplayText notifications stay in
        /// step. The setter's SetValue with an equal value does not raise propertyChanged again, so
        /// this does not recurse.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != oldValue)
            {
                (bindable as CountryCodePicker).SelectedItem = newValue as Country;
            }
        }
        public Country SelectedItem
        {
            get => (Country)GetValue(SelectedItemProperty);
            set
            {
                SetValue(SelectedItemProperty, value);
                // Keeps the popup's selection matched to this control, so reopening the popup
                // starts from the current country.
                if (ViewModel != null) ViewModel.SelectedItem = value;
                OnPropertyChanged(nameof(Image));
                OnPropertyChanged(nameof(DisplayText));
            }
        }
        public string DisplayText 
        { 
            get
            {
                // Only the exact string "CountryName" shows the name. Any other mode, including
                // the default "DialingCode" or null, shows the dialing code.
                switch (DisplayMode)
                {
                    case "CountryName":
                        return SelectedItem?.Name;
                    default: return SelectedItem?.DialingCode; 
                }
            }
        }

        public ObservableCollection<Country> CountryItems
        {
            get => (ObservableCollection<Country>)GetValue(CountryItemsProperty);
            set => SetValue(CountryItemsProperty, value);
        }

        public List<string> Errors
        {
            get => (List<string>)GetValue(ErrorsProperty);
            set => SetValue(ErrorsProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public string DisplayMode
        {
            get => (string)GetValue(DisplayModeProperty);
            set
            {
                // DisplayText is computed and not bindable, so its change has to be raised by
                // hand.
                SetValue(DisplayModeProperty, value);
                OnPropertyChanged(nameof(DisplayText));
            }
        }

        public CountryCodePicker()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            InitializeComponent();
#pragma warning restore
            // Without a container, the constructor stops after loading the XAML, so no popup or
            // handlers are connected.
            if (AppContainer.Container == null) return;

            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                var navigationService = scope.Resolve<INavigationService>();
                // The popup outlives the lifetime scope below, so one instance is reused for every
                // opening.
                _countryCodePickerPopup = (CountryCodePopUp)navigationService.CreateAndBindView<CountryCodeViewModel>();
                _countryCodePickerPopup.Disappearing += PopUpPage_Disappearing;
                _countryCodePickerPopup.ViewModel.PropertyChanged += PopUpPage_PropertyChanged;
            }
            PickerEntry.PropertyChanged += Entry_PropertyChanged;
            PropertyChanged += ValidatablePropertyChanged;
            CountryItems = _countryCodePickerPopup?.ViewModel?.CountryItems;
            // With InputTransparent true the 20-unit error row collapses to 0. The property
            // handlers below repeat this when it changes.
            ErrorLabelRow.Height = InputTransparent ? 0 : 20;
        }

        public CountryCodeViewModel ViewModel => _countryCodePickerPopup?.ViewModel;

        public ImageSource Image
        {
            // With no selection, ImageName is null and so is passed as null.
            get => ImageSource.FromFile(SelectedItem?.ImageName);
        }
        void PopUpPage_Disappearing(object sender, EventArgs e)
        {
            PickerEntry.IsFocused = false;
            // If the view model has no selection, the current SelectedItem is kept. Clearing focus
            // lets the next focus reopen the popup.
            SelectedItem = ViewModel?.SelectedItem ?? SelectedItem;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _countryCodePickerPopup.DisplayMode = DisplayMode;
            // DisplayMode is copied before every push so the popup lists countries in the same
            // mode. The push is not awaited.
            PopupNavigation.Instance.TryPushAsync(_countryCodePickerPopup);

        }

        private static void OnErrorsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // FadeTo is not awaited: when showing, the label is made visible before the fade
            // starts; when clearing, IsVisible becomes false right after the fade begins.
            if ((newValue as List<string>).Count > 0)
            {
                var label = (bindable as CountryCodePicker).ErrorLabel;
                label.IsVisible = true;
                label.FadeTo(1.0, 250, Easing.CubicInOut);
            }
            else
            {
                var label = (bindable as CountryCodePicker).ErrorLabel;
                label.FadeTo(0.0, 250, Easing.CubicInOut);
                label.IsVisible = false;
            }
        }

        private void ValidatablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == InputTransparentProperty.PropertyName)
            {
                ErrorLabelRow.Height = InputTransparent ? 0 : 20;
            }
        }

        private void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FloatingLabelCustomPicker.IsFocusedProperty.PropertyName)
            {
                // Only a gain of focus opens the popup. The loss of focus set on closing does
                // nothing here.
                if (PickerEntry.IsFocused)
                {
                    _countryCodePickerPopup.DisplayMode = DisplayMode;
                    PopupNavigation.Instance.TryPushAsync(_countryCodePickerPopup);
                }
            }
            if (e.PropertyName == InputTransparentProperty.PropertyName)
            {
                ErrorLabelRow.Height = InputTransparent ? 0 : 20;
            }
        }

        private void PopUpPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-exports the list whenever the view model replaces its CountryItems, for example
            // after loading it.
            if (e.PropertyName == "CountryItems")
            {
                CountryItems = _countryCodePickerPopup.ViewModel.CountryItems;
            }
        }

    }
}
