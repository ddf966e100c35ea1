using System.ComponentModel;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// Sizes and places a booking bar of a calendar row. The row is ParentWidth wide and split into
    /// MaxColumns equal columns; the bar's grid item (its binding context) starts StartOffset into
    /// its Column and ends EndOffset into the last of its ColumnSpan columns. For example, with
    /// 10 columns over 500 units, Column 1, StartOffset 0.5, ColumnSpan 1 and EndOffset 1.0 give a
    /// bar 75 units wide starting at 75.
    /// </summary>
    public class RowGridItemSizeBehavior : Behavior<View>
    {
        public static readonly BindableProperty MaxColumnsProperty =
            BindableProperty.Create(nameof(MaxColumns), typeof(int), typeof(RowGridItemSizeBehavior), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((RowGridItemSizeBehavior)bindable).UpdateSize());

        public static readonly BindableProperty ParentWidthProperty =
            BindableProperty.Create(nameof(ParentWidth), typeof(double), typeof(RowGridItemSizeBehavior), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((RowGridItemSizeBehavior)bindable).UpdateSize());

        private View _view;

        public int MaxColumns
        {
            get => (int)GetValue(MaxColumnsProperty);
            set => SetValue(MaxColumnsProperty, value);
        }

        public double ParentWidth
        {
            get => (double)GetValue(ParentWidthProperty);
            set => SetValue(ParentWidthProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;

            // The behavior takes the view's binding context, so its bindings resolve against the
            // same grid item.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += View_BindingContextChanged;
            UpdateSize();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.BindingContextChanged -= View_BindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void View_BindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = _view?.BindingContext;
            UpdateSize();
        }

        private void UpdateSize()
        {
            if (_view?.BindingContext is GridItem item && MaxColumns > 0 && ParentWidth > 0)
            {
                var columnWidth = ParentWidth / MaxColumns;
                var start = (item.Column + item.StartOffset) * columnWidth;
                var width = (item.ColumnSpan + item.EndOffset - item.StartOffset) * columnWidth;

                _view.HorizontalOptions = LayoutOptions.Start;
                _view.Margin = new Thickness(start, _view.Margin.Top, 0, _view.Margin.Bottom);
                _view.WidthRequest = width > 0 ? width : 0;
            }
        }
    }
}
