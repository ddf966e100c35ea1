using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A <see cref="ValidatablePicker"/> view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class ValidatablePicker : ControlView
    {
        /// <summary>
        /// Command to await on when the picker is tapped.
        /// </summary>
        public static readonly BindableProperty PickerCommandProperty = BindableProperty.Create("PickerCommand",
            typeof(ICommand),
            typeof(ValidatablePicker),
            null,
            BindingMode.OneWay,
            null,
            OnCommandChanged);

        /// <summary>
        /// The title of the Picker
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title",
            typeof(string),
            typeof(ValidatablePicker),
            default(string),
            BindingMode.OneWay);
        /// <summary>
        /// The selected index property of the Picker
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex",
            typeof(int),
            typeof(ValidatablePicker),
            -1,
            BindingMode.TwoWay);

        /// <summary>
        /// The items source of the Picker
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource",
            typeof(System.Collections.IList),
            typeof(ValidatablePicker),
            default(System.Collections.IList),
            BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the selected item from the items list
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem",
            typeof(object),
            typeof(ValidatablePicker),
            default(object),
            BindingMode.TwoWay,
            null,
            OnSelectedItemPropertyChanged);

        /// <summary>
        /// The accent color of the Picker
        /// </summary>
        public static readonly BindableProperty AccentColorProperty = BindableProperty.Create("AccentColor",
            typeof(Color),
            typeof(ValidatablePicker),
            Color.Blue);

        /// <summary>
        /// The text color of the Picker
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor",
            typeof(Color),
            typeof(ValidatablePicker),
            Color.Gray);

        /// <summary>
        /// The font size of the label, entry and placeholder text
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize",
            typeof(double),
            typeof(ValidatablePicker),
            default(double));

        /// <summary>
        /// ItemDisplay is a plain property over this field, not a bindable property, so it can be
        /// set directly or in XAML but cannot be the target of a binding.
        /// </summary>
        BindingBase _itemDisplayBinding;

        /// <summary>
        /// Constructs a new <see cref="ValidatablePicker"/> view.
        /// </summary>
        public ValidatablePicker()
        {
            InitializeComponent();
            // Picker exists only after InitializeComponent has run, so these handlers must be
            // attached after it.
            Picker.Unfocused += Picker_Unfocused;
            Picker.Focused += Picker_Focused;
        }

        /// <summary>
        /// Gets or sets the command to execute when the picker is tapped.
        /// </summary>
        public ICommand PickerCommand
        {
            get { return (ICommand)GetValue(PickerCommandProperty); }
            set { SetValue(PickerCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the items source for the picker.
        /// </summary>
        public System.Collections.IList ItemsSource
        {
            get { return (System.Collections.IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected index for the picker.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item for the picker.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title for the picker.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the binding object for the item display.
        /// </summary>
        public BindingBase ItemDisplay
        {
            get { return _itemDisplayBinding; }
            set
            {
                // Assigning the same instance again raises no change events.
                if (_itemDisplayBinding != value)
                {
                    // The inner picker gets the new binding before PropertyChanged is raised, so
                    // listeners already see it applied.
                    OnPropertyChanging();
                    _itemDisplayBinding = value;
                    OnItemDisplayBindingChanged();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color used to accent the floating label and the underline.
        /// </summary>
        public Color AccentColor
        {
            get { return (Color)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the letter color.
        /// </summary>
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size in device-independent units that fonts in the entry and floating title should use.
        /// </summary>
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Gets the currently selected item.
        /// </summary>
        /// <returns>The currently selected item.</returns>
        protected virtual object GetSelectedItem()
        {
            // Every title update decides emptiness through this method, so an override changes
            // when the title floats.
            return SelectedItem;
        }

        /// <summary>
        /// Called only when PickerCommand changes; with the null default the picker starts out
        /// interactive.
        /// </summary>
        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = bindable as ValidatablePicker;

            // A bound command makes the inner picker ignore input, so taps reach the tap gesture
            // recognizer and run PickerCommand instead of opening the list; setting it back to
            // null makes the picker interactive again.
            if (cell != null) cell.Picker.InputTransparent = newValue != null;
        }

        static void OnSelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = bindable as ValidatablePicker;

            if (picker != null)
            {
                // Only a change between no selection and some selection can move the floating
                // title, so switching from one item to another skips the update.
                if (oldValue == null || newValue == null)
                    picker.UpdateFloatingPlaceholder();
            }
        }

        void Picker_Focused(object sender, FocusEventArgs e)
        {
            // With an item selected, focus changes leave the title as it is; only an empty picker
            // is refreshed.
            if (GetSelectedItem() == null)
            {
                UpdateFloatingPlaceholder();
            }
        }

        void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            if (GetSelectedItem() == null)
            {
                UpdateFloatingPlaceholder();
            }
        }

        void OnItemDisplayBindingChanged()
        {
            // A null value leaves the inner picker's current ItemDisplayBinding unchanged.
            if (ItemDisplay != null)
            {
                Picker.ItemDisplayBinding = ItemDisplay;
            }

            // The title state is recomputed from the current focus and selection.
            UpdateFloatingPlaceholder(Picker.IsFocused, GetSelectedItem() == null);
        }

        void UpdateFloatingPlaceholder()
        {
            UpdateFloatingPlaceholder(Picker.IsFocused, GetSelectedItem() == null);
        }
    }
}
