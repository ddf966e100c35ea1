/*
 * Shows the selected item as text over an underline and, when tapped, opens a picker dialog
 * through the navigation service. OpenDialog builds a PickerPromptDialogViewModel from the
 * control's properties. It gives the view model an apply command that writes the dialog's choice
 * back to SelectedItem and closes the dialog. If a template is set, it then finds the shown dialog
 * on the popup stack and gives the dialog's list that template. ShowSelectedItem redraws the text
 * when SelectedItem, ItemDisplay, Placeholder or PlaceholderColor changes, and shows the
 * placeholder when nothing is selected.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Views.CustomControls.PromptDialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A choice field for long lists: the field shows the selected item (through ItemDisplay, as
    /// the picker's ItemDisplayBinding); a tap opens the picker dialog titled DialogTitle with
    /// ListItemsSource drawn by ListItemTemplate, searchable by the SearchBy property of the items.
    /// Applying a choice (at once when IsAutoApplyEnabled) sets SelectedItem (two-way) and closes
    /// the dialog.
    /// </summary>
    public class ValidatableFloatingPickerTemplate : ControlView
    {
        /// <summary>
        /// Two-way, so a choice applied in the dialog reaches the binding source, and the change
        /// handler redraws the label.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ValidatableFloatingPickerTemplate), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableFloatingPickerTemplate)bindable).ShowSelectedItem());

        public static readonly BindableProperty ListItemsSourceProperty =
            BindableProperty.Create(nameof(ListItemsSource), typeof(IEnumerable), typeof(ValidatableFloatingPickerTemplate));

        public static readonly BindableProperty ListItemTemplateProperty =
            BindableProperty.Create(nameof(ListItemTemplate), typeof(DataTemplate), typeof(ValidatableFloatingPickerTemplate));

        public static readonly BindableProperty DialogTitleProperty =
            BindableProperty.Create(nameof(DialogTitle), typeof(string), typeof(ValidatableFloatingPickerTemplate));

        public static readonly BindableProperty SearchByProperty =
            BindableProperty.Create(nameof(SearchBy), typeof(string), typeof(ValidatableFloatingPickerTemplate));

        public static readonly BindableProperty IsAutoApplyEnabledProperty =
            BindableProperty.Create(nameof(IsAutoApplyEnabled), typeof(bool), typeof(ValidatableFloatingPickerTemplate), false);

        private readonly Label _selectedItemLabel;
        private readonly BoxView _underline;
        /// <summary>
        /// A plain field rather than a bindable property; its setter redraws the label.
        /// </summary>
        private BindingBase _itemDisplay;

        public ValidatableFloatingPickerTemplate()
        {
            _selectedItemLabel = new Label { FontSize = 16, VerticalTextAlignment = TextAlignment.Center, MinimumHeightRequest = 36, LineBreakMode = LineBreakMode.TailTruncation };
            // The underline takes PlaceholderColor here and again in ShowSelectedItem, so later
            // colour changes reach it.
            _underline = new BoxView { HeightRequest = 1, Color = PlaceholderColor };
            View = new StackLayout { Spacing = 4, Children = { _selectedItemLabel, _underline } };
            // The same icon is passed to the dialog when it opens.
            IconSource = "thl-carret-down";

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) => OpenDialog();
            GestureRecognizers.Add(tapGestureRecognizer);

            // Placeholder and PlaceholderColor belong to the base control, so their changes are
            // caught through this control's own PropertyChanged event.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == PlaceholderProperty.PropertyName || args.PropertyName == PlaceholderColorProperty.PropertyName)
                {
                    ShowSelectedItem();
                }
            };
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public IEnumerable ListItemsSource
        {
            get => (IEnumerable)GetValue(ListItemsSourceProperty);
            set => SetValue(ListItemsSourceProperty, value);
        }

        public DataTemplate ListItemTemplate
        {
            get => (DataTemplate)GetValue(ListItemTemplateProperty);
            set => SetValue(ListItemTemplateProperty, value);
        }

        public string DialogTitle
        {
            get => (string)GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        /// <summary>
        /// The property of the items the dialog's search looks in; string items are searched
        /// themselves.
        /// </summary>
        public string SearchBy
        {
            get => (string)GetValue(SearchByProperty);
            set => SetValue(SearchByProperty, value);
        }

        public bool IsAutoApplyEnabled
        {
            get => (bool)GetValue(IsAutoApplyEnabledProperty);
            set => SetValue(IsAutoApplyEnabledProperty, value);
        }

        /// <summary>
        /// How an item is shown in the field: a binding whose path is read on the item ("." or
        /// no path shows the item itself). Not bindable, as the picker's ItemDisplayBinding.
        /// </summary>
        public BindingBase ItemDisplay
        {
            get => _itemDisplay;
            set
            {
                _itemDisplay = value;
                ShowSelectedItem();
            }
        }

        private void OpenDialog()
        {
            // Nothing opens while the control is disabled or before the container exists, since
            // the navigation service comes from it.
            if (!IsEnabled || AppContainer.Container == null)
            {
                return;
            }

            var dialogViewModel = new PickerPromptDialogViewModel
            {
                Title = DialogTitle,
                Items = ListItemsSource?.Cast<object>().ToList() ?? Enumerable.Empty<object>(),
                SelectedItem = SelectedItem,
                IsAutoApplyEnabled = IsAutoApplyEnabled,
                ItemDisplay = SearchBy
            };

            INavigationService navigationService;
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                navigationService = scope.Resolve<INavigationService>();
            }

            // The command captures this view model and control, so applying writes the dialog's
            // current choice to SelectedItem before closing.
            dialogViewModel.ApplyCommand = new Command(async () =>
            {
                SelectedItem = dialogViewModel.SelectedItem;
                await navigationService.ClosePromptDialog().ConfigureAwait(true);
            });

            navigationService.TryDisplayDialogWithContent(IconSource, DialogTitle, dialogViewModel);

            // The dialog draws the items with the template given here, if any.
            if (ListItemTemplate != null)
            {
                // The lookup is queued on the main thread, behind the display call. It matches the
                // dialog by its view model reference, so only this control's dialog is changed; if
                // no dialog or list is found, the dialog keeps its own template.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var dialog = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<PickerPromptDialogView>()
                        .LastOrDefault(d => ReferenceEquals(d.ViewModel, dialogViewModel));
                    var list = dialog?.FindByName<ListView>("ListItems");
                    if (list != null)
                    {
                        list.ItemTemplate = ListItemTemplate;
                    }
                });
            }
        }

        private void ShowSelectedItem()
        {
            // Returns while the label has not been built yet.
            if (_selectedItemLabel == null)
            {
                return;
            }

            var item = SelectedItem;
            if (item == null)
            {
                _selectedItemLabel.Text = Placeholder;
                _selectedItemLabel.TextColor = PlaceholderColor;
            }
            else
            {
                _selectedItemLabel.Text = DisplayTextOf(item);
                // Color.Default replaces the placeholder colour once an item is shown.
                _selectedItemLabel.TextColor = Color.Default;
            }

            _underline.Color = PlaceholderColor;
            UpdateFloatingPlaceholder(false, item == null);
        }

        private string DisplayTextOf(object item)
        {
            // Only a Binding's Path is used; any other BindingBase, or no binding, falls back to
            // the item's ToString.
            var path = (ItemDisplay as Binding)?.Path;
            if (string.IsNullOrEmpty(path) || path == ".")
            {
                return item.ToString();
            }

            // Follows a dotted path such as "Country.Name" on the item.
            object value = item;
            foreach (var part in path.Split('.'))
            {
                // Each part reads a public property of the value before it. A missing property or
                // null value on the way gives null, which leaves the label empty; "Country.Name"
                // on an item whose Country has Name "Peru" shows "Peru".
                value = value?.GetType().GetRuntimeProperty(part)?.GetValue(value);
            }

            return value?.ToString();
        }
    }
}
