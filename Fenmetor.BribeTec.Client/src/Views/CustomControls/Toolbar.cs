using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// The bar at the bottom of a screen: LeftItems side by side from the left, RightItem (the main
    /// action, such as continue or submit) on the right.
    /// </summary>
    public class Toolbar : ContentView
    {
        public static readonly BindableProperty RightItemProperty =
            BindableProperty.Create(nameof(RightItem), typeof(ToolbarItem), typeof(Toolbar), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Toolbar)bindable)._rightContainer.Content = (ToolbarItem)newValue);

        private readonly StackLayout _leftContainer;
        private readonly ContentView _rightContainer;
        private readonly ObservableCollection<ToolbarItem> _leftItems = new ObservableCollection<ToolbarItem>();

        public Toolbar()
        {
            _leftContainer = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, HorizontalOptions = LayoutOptions.Start };
            _rightContainer = new ContentView { HorizontalOptions = LayoutOptions.End };

            var layout = new Grid
            {
                ColumnSpacing = 0,
                MinimumHeightRequest = 56,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            layout.Children.Add(_leftContainer, 0, 0);
            layout.Children.Add(_rightContainer, 1, 0);
            Content = layout;

            _leftItems.CollectionChanged += LeftItems_CollectionChanged;
        }

        /// <summary>
        /// The items on the left, in order. Items added or removed show at once.
        /// </summary>
        public IList<ToolbarItem> LeftItems => _leftItems;

        public ToolbarItem RightItem
        {
            get => (ToolbarItem)GetValue(RightItemProperty);
            set => SetValue(RightItemProperty, value);
        }

        private void LeftItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _leftContainer.Children.Clear();
            foreach (var item in _leftItems)
            {
                _leftContainer.Children.Add(item);
            }
        }
    }
}
