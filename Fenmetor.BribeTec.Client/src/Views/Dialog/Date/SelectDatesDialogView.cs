/*
 * Builds the date filter dialog in code: three tappable checkbox rows, two date pickers and a
 * Clear/Apply toolbar, bound to view model properties and commands.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Extensions;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Toolbar = Fenmetor.BribeTec.Client.Views.CustomControls.Toolbar;
using ToolbarItem = Fenmetor.BribeTec.Client.Views.CustomControls.ToolbarItem;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date {

    /// <summary>
    /// SelectDatesDialogView
    /// </summary>
    public partial class SelectDatesDialogView : DateFilterDialogBaseView, IDialogView<SelectDatesDialogViewModel> {

        /// <summary>
        /// Each row's binding context is its checkbox item, so its tap reaches the command through
        /// this view's BindingContext and passes that item as the parameter.
        /// </summary>
        private void InitializeComponent() {
            var appResources = Application.Current.Resources;

            this.DateFilterDialogViewField = this;

            var resourceDictionary = new ResourceDictionary();

            var stackLayoutSpacing = new OnPlatform<double>();
            stackLayoutSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 12d });
            stackLayoutSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 5d });
            stackLayoutSpacing.Platforms.Add(new On { Platform = new List<string> { "UWP" }, Value = 12d });
            resourceDictionary.Add("StackLayoutSpacing", stackLayoutSpacing);

            var checkboxLabelStyle = new Style(typeof(Label));
            checkboxLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["CatamaranMedium"] });
            checkboxLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            checkboxLabelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = new Binding("Description") });
            checkboxLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["MainTextColor"] });
            checkboxLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            checkboxLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            resourceDictionary.Add("CheckboxLabelStyle", checkboxLabelStyle);

            var checkboxIconStyle = new Style(typeof(FontIcon));
            var selectedTrigger = new DataTrigger(typeof(FontIcon)) { Binding = new Binding("IsSelected"), Value = "True" };
            selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("Primary") });
            checkboxIconStyle.Triggers.Add(selectedTrigger);
            checkboxIconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["CatamaranMedium"] });
            checkboxIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
            checkboxIconStyle.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-square" });
            checkboxIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["SubTextColor"] });
            checkboxIconStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            resourceDictionary.Add("CheckboxIconStyle", checkboxIconStyle);

            this.Resources = resourceDictionary;

            var rootLayout = new StackLayout { Spacing = 12 };

            var thisWeekLayout = new StackLayout { Margin = new Thickness(16, 10, 16, 0), Orientation = StackOrientation.Horizontal };
            thisWeekLayout.SetBinding(BindableObject.BindingContextProperty, new Binding("ThisWeekCheckbox"));
            var thisWeekTap = new TapGestureRecognizer();
            thisWeekTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CheckboxTappedCommand", source: this));
            thisWeekTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            thisWeekLayout.GestureRecognizers.Add(thisWeekTap);
            thisWeekLayout.Children.Add(new Label { Style = checkboxLabelStyle });
            thisWeekLayout.Children.Add(new FontIcon { Style = checkboxIconStyle });
            rootLayout.Children.Add(thisWeekLayout);

            var lastWeekLayout = new StackLayout { Margin = new Thickness(16, 0), Orientation = StackOrientation.Horizontal };
            lastWeekLayout.SetBinding(BindableObject.BindingContextProperty, new Binding("LastWeekCheckbox"));
            var lastWeekTap = new TapGestureRecognizer();
            lastWeekTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CheckboxTappedCommand", source: this));
            lastWeekTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            lastWeekLayout.GestureRecognizers.Add(lastWeekTap);
            lastWeekLayout.Children.Add(new Label { Style = checkboxLabelStyle });
            lastWeekLayout.Children.Add(new FontIcon { Style = checkboxIconStyle });
            rootLayout.Children.Add(lastWeekLayout);

            var dateRangeLayout = new StackLayout { Margin = new Thickness(16, 0), Orientation = StackOrientation.Horizontal };
            dateRangeLayout.SetBinding(BindableObject.BindingContextProperty, new Binding("DateRangeCheckbox"));
            var dateRangeTap = new TapGestureRecognizer();
            dateRangeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CheckboxTappedCommand", source: this));
            dateRangeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            dateRangeLayout.GestureRecognizers.Add(dateRangeTap);
            dateRangeLayout.Children.Add(new Label { Style = checkboxLabelStyle });
            dateRangeLayout.Children.Add(new FontIcon { Style = checkboxIconStyle });
            rootLayout.Children.Add(dateRangeLayout);

            var datePickersLayout = new StackLayout { Margin = new Thickness(16, 0) };
            datePickersLayout.Spacing = stackLayoutSpacing;
            var dateRangeTrigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("IsSelected"), Value = "True" };
            dateRangeTrigger.SetBinding(BindableObject.BindingContextProperty, new Binding("DateRangeCheckbox"));
            dateRangeTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            datePickersLayout.Triggers.Add(dateRangeTrigger);

            var fromDatePicker = new ValidatableDatePicker();
            fromDatePicker.AccentColor = (Color)appResources["Primary"];
            fromDatePicker.AutomationId = "FromDatePicker";
            fromDatePicker.SetBinding(ControlView.ErrorsProperty, new Binding("FromDateValidatable.Errors"));
            fromDatePicker.Format = (string)((IMarkupExtension)new FormatSourceExtension { Type = typeof(DateTime) }).ProvideValue(null);
            fromDatePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsDatePickerEnabled"));
            fromDatePicker.SetBinding(ControlView.IsValidProperty, new Binding("FromDateValidatable.IsValid"));
            fromDatePicker.SetBinding(ValidatableDatePicker.NullableDateProperty, new Binding("FromDate"));
            fromDatePicker.Placeholder = (string)((IMarkupExtension)new TranslateExtension { Text = "LblFromDate" }).ProvideValue(null);
            fromDatePicker.PlaceholderColor = (Color)appResources["MainTextColor"];
            fromDatePicker.Style = (Style)appResources["ValidatableDatePickerStyle"];
            this.FromDatePicker = fromDatePicker;
            datePickersLayout.Children.Add(fromDatePicker);

            var toDatePicker = new ValidatableDatePicker();
            toDatePicker.AccentColor = (Color)appResources["Primary"];
            toDatePicker.AutomationId = "ToDatePicker";
            toDatePicker.SetBinding(ControlView.ErrorsProperty, new Binding("ToDateValidatable.Errors"));
            toDatePicker.Format = (string)((IMarkupExtension)new FormatSourceExtension { Type = typeof(DateTime) }).ProvideValue(null);
            toDatePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsDatePickerEnabled"));
            toDatePicker.SetBinding(ControlView.IsValidProperty, new Binding("ToDateValidatable.IsValid"));
            toDatePicker.SetBinding(ValidatableDatePicker.NullableDateProperty, new Binding("ToDate"));
            toDatePicker.Placeholder = (string)((IMarkupExtension)new TranslateExtension { Text = "LblToDate" }).ProvideValue(null);
            toDatePicker.PlaceholderColor = (Color)appResources["MainTextColor"];
            toDatePicker.Style = (Style)appResources["ValidatableDatePickerStyle"];
            this.ToDatePicker = toDatePicker;
            datePickersLayout.Children.Add(toDatePicker);

            rootLayout.Children.Add(datePickersLayout);

            var toolbar = new Toolbar();
            toolbar.AutomationId = "Toolbar";
            toolbar.SetDynamicResource(VisualElement.BackgroundColorProperty, "ToolbarBackgroundColor");
            toolbar.VerticalOptions = LayoutOptions.End;

            var clearItem = new ToolbarItem();
            clearItem.AutomationId = "Clear";
            clearItem.BackgroundColor = (Color)appResources["Primary"];
            clearItem.SetBinding(ToolbarItem.CommandProperty, new Binding("ClearCommand"));
            clearItem.DisabledBackgroundColor = (Color)appResources["SubTextColor"];
            clearItem.SetValue(ToolbarItem.DisabledColorProperty, Color.White);
            clearItem.FontFamily = (string)appResources["CatamaranSemiBold"];
            clearItem.SetValue(ToolbarItem.IconProperty, "thl-clear");
            clearItem.SetValue(ToolbarItem.TextProperty, "Clear");
            clearItem.SetValue(ToolbarItem.ColorProperty, Color.White);
            toolbar.LeftItems.Add(clearItem);

            var applyItem = new ToolbarItem();
            applyItem.AutomationId = "Apply";
            applyItem.BackgroundColor = (Color)appResources["Primary"];
            applyItem.SetBinding(ToolbarItem.CommandProperty, new Binding("ApplyCommand"));
            applyItem.DisabledBackgroundColor = (Color)appResources["SubTextColor"];
            applyItem.SetValue(ToolbarItem.DisabledColorProperty, Color.White);
            applyItem.FontFamily = (string)appResources["CatamaranSemiBold"];
            applyItem.SetValue(ToolbarItem.IconProperty, "thl-check-circle");
            applyItem.SetValue(ToolbarItem.TextProperty, "Apply");
            applyItem.SetValue(ToolbarItem.ColorProperty, Color.White);
            toolbar.RightItem = applyItem;

            rootLayout.Children.Add(toolbar);

            this.SetValue(ContentPage.ContentProperty, rootLayout);
        }
    }
}
