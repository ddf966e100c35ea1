/*
 * Renders a bindable sequence of items as a vertical stack of views, each built from ItemTemplate
 * and bound to its item. Setting ItemsSource rebuilds every child. When the source raises
 * collection-change notifications, the control subscribes to them so that later adds, removes and
 * resets patch the stack in place instead of rebuilding it. A single tap recognizer is shared by
 * all item views and re-raises taps as ItemTapped, carrying the tapped view's binding context.
 * Spacing is forwarded to the inner stack through a binding, so it only needs setting on this
 * control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    public class CollectionView : ContentView
    {
        /// <summary>
        /// Validation passes only for templates whose content is a View; null is accepted.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CollectionView), null,
                BindingMode.TwoWay, propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate), validateValue: ValidateTemplate);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.Generic.IEnumerable<object>), typeof(CollectionView), null,
                BindingMode.TwoWay,
                propertyChanged: OnItemSourceChanged);

        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(CollectionView), 0d, BindingMode.TwoWay);

        /// <summary>
        /// Holds the generated item views and is this control's only content.
        /// </summary>
        private readonly StackLayout _stack;
        /// <summary>
        /// Every generated item view gets this same recognizer, so the view that was tapped arrives
        /// as the sender.
        /// </summary>
        private readonly TapGestureRecognizer _itemTapGestureRecognizer;

        public CollectionView()
        {
            _itemTapGestureRecognizer = new TapGestureRecognizer() { NumberOfTapsRequired = 1, };

            _itemTapGestureRecognizer.Tapped += OnItemTapped;

            _stack =  new StackLayout();
            // Binding to this control's Spacing means later changes to Spacing reach the stack
            // with no extra code.
            _stack.SetBinding(StackLayout.SpacingProperty, new Binding("Spacing", source: this));

            Content = _stack;
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        /// <summary>
        /// Builds one throwaway instance of the template to check that its root is a View, since
        /// CreateView needs a View to add to the stack.
        /// </summary>
        private static bool ValidateTemplate(BindableObject bindable, object value)
        {
            if (null == value)
            {
                return true;
            }

            var template = (DataTemplate)value;
            var content = template.CreateContent();

            return content is View;
        }

        private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (CollectionView)bindable;

            // Detaching from the old collection first stops a replaced source from still editing
            // this stack.
            if (oldValue is INotifyCollectionChanged observableOld)
            {
                observableOld.CollectionChanged -= view.OnItemsSourceCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged observableNew)
            {
                observableNew.CollectionChanged += view.OnItemsSourceCollectionChanged;
            }

            // Any new source, including null, discards every existing child before the rebuild
            // below.
            view._stack.Children.Clear();

            if (null != newValue)
            {
                foreach (var item in (IEnumerable<object>)newValue)
                {
                    var itemView = view.CreateView(item);

                    view._stack.Children.Add(itemView);
                }
            }

            view.UpdateChildrenLayout();
            view.InvalidateLayout();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var wasChanged = false;

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _stack.Children.Clear();

                if (null != ItemsSource)
                {
                    foreach (var item in ItemsSource)
                    {
                        _stack.Children.Add(CreateView(item));
                    }
                }

                wasChanged = true;
            }

            // For a Replace, both OldItems and NewItems are set, so this removal runs before the
            // insert below.
            if (null != e.OldItems)
            {
                _stack.Children.RemoveAt(e.OldStartingIndex);

                wasChanged = true;
            }

            if (null != e.NewItems)
            {
                // New views go in at consecutive positions starting from NewStartingIndex; for
                // example, two items at index 2 land at 2 and 3, keeping their order.
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    var item = e.NewItems[i];
                    var itemView = CreateView(item);

                    _stack.Children.Insert(i + e.NewStartingIndex, itemView);
                }

                wasChanged = true;
            }

            // Layout is refreshed once after all edits and is skipped for notifications that
            // touched no children.
            if (wasChanged)
            {
                UpdateChildrenLayout();
                InvalidateLayout();
            }
        }

        private void OnItemTapped(object sender, EventArgs e)
        {
            // The tapped view's BindingContext is the item it was created for, unless the template
            // set its own; the group argument is null.
            ItemTapped?.Invoke(sender, new ItemTappedEventArgs(null, (sender as View).BindingContext));
        }

        private View CreateView(object item)
        {
            // Each call instantiates a fresh view, so items never share a view instance.
            var view = ItemTemplate.CreateContent() as View;

            if (null != view)
            {
                // A binding context already set inside the template is kept instead of the item.
                if (null == view.BindingContext)
                {
                    view.BindingContext = item;
                }

                view.Parent = this;
                view.GestureRecognizers.Add(_itemTapGestureRecognizer);
            }

            return view;
        }
    }
}
