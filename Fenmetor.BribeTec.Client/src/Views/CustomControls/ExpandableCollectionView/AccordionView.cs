/*
 * Shows a nested collection as a vertical accordion. Each inner sequence of ItemsSource becomes
 * one ExpandableView, with a header from GroupHeaderTemplate and a body that is a StackLayout
 * filled from the group with ItemTemplate. Assigning ItemsSource rebuilds every child, while an
 * observable source is then followed incrementally by removing and inserting views by position.
 * Each created view gets OnHeaderTapped attached, so tapping one header collapses the other
 * expanded groups. DisposeExpandableView detaches that handler again whenever a view leaves the
 * stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.ExpandableCollectionView
{
    public class AccordionView : ContentView
    {
        public AccordionView()
        {
            // Children are the group views created here, kept in source order; the
            // collection-change handler relies on that order when it inserts by index.
            _stack = new StackLayout
            {
                Spacing = 2,
            };
            Content = _stack;
        }

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(AccordionView), default(DataTemplate), BindingMode.OneWay,
            ValidateTemplate);

        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate),
            typeof(DataTemplate), typeof(AccordionView), default(DataTemplate), BindingMode.OneWay,
            ValidateTemplate);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<IEnumerable<object>>), typeof(AccordionView), default(IEnumerable<IEnumerable<object>>), BindingMode.OneWay,
                propertyChanged: OnItemSourceChanged);

        /// <summary>
        /// ArrowColor is read only when a group view is created, so changing it later leaves the
        /// arrows of existing views unchanged.
        /// </summary>
        public static readonly BindableProperty ArrowColorProperty = BindableProperty.Create(nameof(ArrowColor), typeof(Color), typeof(AccordionView),
            Color.White, BindingMode.OneWay);

        private readonly StackLayout _stack;

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); }
            set { SetValue(GroupHeaderTemplateProperty, value); }
        }

        public Color ArrowColor
        {
            get { return (Color)GetValue(ArrowColorProperty); }
            set { SetValue(ArrowColorProperty, value); }
        }

        public IEnumerable<IEnumerable<object>> ItemsSource
        {
            get => (IEnumerable<IEnumerable<object>>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Validation instantiates the template once and accepts it only if its root is a View.
        /// Null is allowed, and a template whose content is a Cell or other non-View is rejected
        /// when assigned.
        /// </summary>
        private static bool ValidateTemplate(BindableObject bindable, object value)
        {
            if (value == null)
            {
                return true;
            }

            var template = (DataTemplate)value;
            return template.CreateContent() is View;
        }

        /// <summary>
        /// Full rebuild: it moves the change subscription from the old collection to the new one
        /// and detaches and discards every existing group view. It then creates one view per group
        /// of the new value; a null value leaves the accordion empty.
        /// </summary>
        private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stopwatch = Stopwatch.StartNew();

            var accordionView = (AccordionView)bindable;
            if (oldValue is INotifyCollectionChanged collectionChangedBefore)
            {
                collectionChangedBefore.CollectionChanged -= accordionView.OnItemsSourceCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged collectionChangedAfter)
            {
                collectionChangedAfter.CollectionChanged += accordionView.OnItemsSourceCollectionChanged;
            }

            // Detaching before clearing means the removed views stop calling OnHeaderTapped and
            // drop their group as BindingContext.
            foreach (View childExpandableView in accordionView._stack.Children)
            {
                if (childExpandableView is ExpandableView expandableView)
                {
                    accordionView.DisposeExpandableView(expandableView);   
                }
            }
            
            accordionView._stack.Children.Clear();
            
            if (newValue != null)
            {
                var itemsSource = (IEnumerable<IEnumerable<object>>)newValue;
                foreach (var groupItems in itemsSource)
                {
                    var expandableView = accordionView.CreateExpandableView(groupItems);

                    accordionView._stack.Children.Add(expandableView);
                }
            }

            accordionView.UpdateChildrenLayout();
            accordionView.InvalidateLayout();
        }

        /// <summary>
        /// Reset is handled as a full rebuild. Passing the same collection as old and new value
        /// unsubscribes and then resubscribes it, leaving exactly one subscription.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                OnItemSourceChanged(this, ItemsSource, ItemsSource);
                return;
            }

            var needUpdateLayout = false;
            // Removed groups are matched to views by reference equality of BindingContext, and a
            // group with no matching view is skipped. Replace and Move events carry both lists, so
            // they run as a removal followed by an insertion.
            if (e.OldItems != null)
            {
                foreach (var child in e.OldItems)
                {
                    var oldView = _stack.Children.OfType<ExpandableView>().FirstOrDefault(v => v.BindingContext == child);
                    if (oldView is ExpandableView expandableView)
                    {
                        _stack.Children.Remove(expandableView);
                        DisposeExpandableView(expandableView);   
                    }
                }

                needUpdateLayout = true;
            }

            if (e.NewItems != null)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    var groupItems = (IEnumerable<object>)e.NewItems[i];
                    var expandableView = CreateExpandableView(groupItems);

                    // Each new view goes to its source position. For example, two groups added at
                    // index 3 land at children 3 and 4, which holds while the stack mirrors the
                    // source order.
                    _stack.Children.Insert(i + e.NewStartingIndex, expandableView);
                }

                needUpdateLayout = true;
            }

            if (needUpdateLayout)
            {
                UpdateChildrenLayout();
                InvalidateLayout();
            }
        }

        /// <summary>
        /// The group itself becomes the BindingContext, so the path bindings below resolve against
        /// the group object.
        /// </summary>
        private ExpandableView CreateExpandableView(IEnumerable<object> item)
        {
            var view = new ExpandableView
            {
                BindingContext = item,
            };
            view.HeaderTapped += OnHeaderTapped;
            view.Header = CreateExpandableViewHeader(item);
            view.ContentView = CreateContentBindableStackLayout(item);
            // Reflection on the group's runtime type sets the two-way binding only when the group
            // declares the property. Expanding, collapsing or hiding the view then writes back to
            // the group.
            var isExpandedExist = item.GetType().GetProperty("IsExpanded") != null;
            if (isExpandedExist)
            {
                view.SetBinding(ExpandableView.IsExpandedProperty, "IsExpanded", BindingMode.TwoWay);
            }

            var isVisibleExist = item.GetType().GetProperty("IsVisible") != null;
            if (isVisibleExist)
            {
                view.SetBinding(ExpandableView.IsVisibleProperty, "IsVisible", BindingMode.TwoWay);
            }
            // An empty group gets no arrow, and a null group also counts as empty.
            view.IsArrowVisible = item?.Any() ?? false;
            view.ArrowColor = ArrowColor;

            return view;
        }

        private StackLayout CreateContentBindableStackLayout(IEnumerable<object> itemsSource)
        {
            var stack = new StackLayout
            {
                Spacing = 1
            };
            
            // BindableLayout creates one child per element of the group from ItemTemplate, and
            // keeps the children in step if the group itself raises collection changes.
            BindableLayout.SetItemTemplate(stack, ItemTemplate);
            BindableLayout.SetItemsSource(stack, itemsSource);

            return stack;
        }

        private View CreateExpandableViewHeader(object bindingContext) 
        {
            // Returns null when no header template is set. A BindingContext the template assigns
            // itself is kept; otherwise the group is used.
            var headerView = GroupHeaderTemplate?.CreateContent() as View;
            if (headerView != null && headerView.BindingContext == null)
            {
                headerView.BindingContext = bindingContext;
            }

            return headerView;
        }

        /// <summary>
        /// Accordion rule: every other expanded view is collapsed, while the tapped view's own
        /// state is not changed here.
        /// </summary>
        private void OnHeaderTapped(object sender, EventArgs e)
        {
            IEnumerable<ExpandableView> views = _stack?.Children.Cast<ExpandableView>();
            foreach (var headerView in views.Where(x => x != sender && x.IsExpanded))
            {
                headerView.IsExpanded = false;
            }
        }

        /// <summary>
        /// Undoes the wiring from CreateExpandableView. The view no longer reaches OnHeaderTapped,
        /// and its bindings no longer write to the group.
        /// </summary>
        private void DisposeExpandableView(ExpandableView expandableView)
        {
            expandableView.HeaderTapped -= OnHeaderTapped;
            expandableView.BindingContext = null;
        }
    }
}
