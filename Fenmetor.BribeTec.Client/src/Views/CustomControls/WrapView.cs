/*
 * Turns a bound collection into the child views of a WrapLayout: each item becomes one view, built
 * from ItemTemplate (or from a template chosen per item by a DataTemplateSelector) with the item
 * as its binding context, or a Label showing the item's text when no template is set. Assigning
 * ItemsSource or ItemTemplate fires a property-changed callback, and both callbacks lead into
 * PopulateWith, which discards every existing child and rebuilds the children in enumeration
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Layout;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    public class WrapView : WrapLayout
    {
        /// <summary>
        /// BindableProperty for the <see cref="ItemsSource"/> property.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
                nameof(ItemsSource), 
                typeof(IEnumerable), 
                typeof(WrapView), 
                default(IEnumerable), 
                BindingMode.OneWay, 
                propertyChanged: OnItemSourceChanged);

        /// <summary>
        /// BindableProperty for the <see cref="ItemTemplate"/> property.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
                nameof(ItemTemplate), 
                typeof(DataTemplate), 
                typeof(WrapView), 
                default(DataTemplate), 
                BindingMode.OneWay,
                propertyChanged: OnItemTemplateChanged);



        /// <summary>
        /// BindableProperty for the <see cref="SelectedItem"/> property.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem),
            typeof(bool),
            typeof(WrapView),
            false,
            BindingMode.TwoWay,
            propertyChanged: OnSelectedItemChanged);

        /// <summary>
        /// BindableProperty for the <see cref="TapCommand"/> property.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand),
            typeof(ICommand),
            typeof(WrapView),
            default(ICommand),
            BindingMode.TwoWay);

        public bool SelectedItem
        {
            get { return (bool)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue ( ItemsSourceProperty, value ); }
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate) GetValue ( ItemTemplateProperty ); }
            set { SetValue ( ItemTemplateProperty, value ); }
        }

        /// <summary>
        /// A null new value fails the IEnumerable pattern match, so unsetting the source leaves the
        /// current children in place.
        /// </summary>
        protected static void OnItemSourceChanged ( BindableObject bindable, object oldValue, object newValue )
        {
            if ( newValue is IEnumerable items )
            {
                ( bindable as WrapView ).PopulateWith ( items );
            }
        }

        protected static void OnItemTemplateChanged ( BindableObject bindable, object oldValue, object newValue )
        {
            // The rebuild reuses the current ItemsSource; if that is null, PopulateWith only
            // clears the children.
            var self = bindable as WrapView;
            self.PopulateWith(self.ItemsSource);
        }

        private static void OnSelectedItemChanged(
                    BindableObject bindable, 
                    object oldValue, 
                    object newValue)
        {
        }

        /// <summary>
        /// Full rebuild rather than an incremental update: after a call with three items there are
        /// exactly three children, whatever was there before.
        /// </summary>
        private void PopulateWith ( IEnumerable items )
        {
            // Clearing first keeps repeated calls from stacking duplicate views.
            Children.Clear ();
            if ( items == null )
            {
                return;
            }

            foreach ( var item in items )
            {
                View itemView;
                // This is checked before the plain-template branch because a DataTemplateSelector
                // is itself a DataTemplate; it picks a template for each item, with a null
                // container passed.
                if ( ItemTemplate is DataTemplateSelector templateSelector )
                {
                    var template = templateSelector.SelectTemplate ( item, null );
                    itemView = template.CreateContent () as View;
                    // Setting the item as the binding context lets bindings inside the template
                    // resolve against that item's properties.
                    itemView.BindingContext = item;
                }
                else if(ItemTemplate != null)
                {
                    // CreateContent runs once per item, so every item gets its own view instance.
                    itemView =  ItemTemplate.CreateContent () as View;
                    itemView.BindingContext = item;
                }
                else
                {
                    // Without a template, each item is shown as a Label holding its ToString text;
                    // for example, the number 5 becomes "5".
                    itemView = new Label { Text = item.ToString () };
                }

                // Children are added in enumeration order, and WrapLayout decides where each one
                // is placed.
                Children.Add ( itemView );
            }
        }
    }
}
