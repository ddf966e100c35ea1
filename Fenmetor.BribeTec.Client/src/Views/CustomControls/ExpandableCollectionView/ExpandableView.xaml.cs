/*
 * A content view with a header that expands and collapses the content below it when the header is
 * tapped. A tap raises HeaderTapped and flips IsExpanded, and the change callback for IsExpanded
 * passes the new value to Toggle, which runs ContentContainer's Expand or Collapse on the main
 * thread. A binding or code that sets IsExpanded goes through the same path. A PropertyChanged
 * handler copies a non-null IsArrowVisible onto the arrow's visibility.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.ExpandableCollectionView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpandableView : ContentView
    {
        /// <summary>
        /// The change callback is the only place that starts expanding or collapsing, so setting
        /// the property is the way to drive the view.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool),
            typeof(ExpandableView), false, BindingMode.TwoWay, null, (b, o, n) =>
            {
                if (b is ExpandableView expandable)
                    expandable.Toggle((bool)n);
            });

        /// <summary>
        /// Nullable so that null can mean the arrow keeps the visibility it already has, which the
        /// PropertyChanged handler skips.
        /// </summary>
        public static readonly BindableProperty IsArrowVisibleProperty = BindableProperty.Create(nameof(IsArrowVisible), typeof(bool?), typeof(ExpandableView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ArrowColorProperty = BindableProperty.Create(nameof(ArrowColor), typeof(Color), typeof(ExpandableView), Color.White, BindingMode.TwoWay);

        public event EventHandler HeaderTapped;

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public ExpandableView()
        {
            InitializeComponent();
            PropertyChanged += ExpandableView_PropertyChanged;
        }

        /// <summary>
        /// Returns early if ContentContainer is null. The animation is queued on the main thread
        /// and not awaited, so Toggle completes before the animation has run.
        /// </summary>
        private async Task Toggle(bool expand)
        {
            if (ContentContainer == null)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (expand)
                    await ContentContainer.Expand(true);
                else
                    await ContentContainer.Collapse(true);
            });
        }

        public View Header
        {
            get { return HeaderContainer.Content; }
            set
            {
                // Each non-null view gets its own single-tap recognizer, whose command calls
                // OnHeaderTapped. A null value clears the header without adding one.
                if (value != null)
                {
                    var gestureRecognizer = new TapGestureRecognizer();
                    gestureRecognizer.NumberOfTapsRequired = 1;
                    gestureRecognizer.Command = new Command(() => OnHeaderTapped(value, EventArgs.Empty));
                    value.GestureRecognizers.Add(gestureRecognizer);
                }

                HeaderContainer.Content = value;
            }
        }

        public View ContentView
        {
            get { return ContentContainer.Children.FirstOrDefault(); }
            // Holds at most one child: any existing children are removed first, and null leaves
            // the container empty, so the getter then returns null.
            set
            {
                if (ContentContainer.Children.Any())
                    ContentContainer.Children.Clear();

                if (value != null)
                    ContentContainer.Children.Add(value);
            }
        }

        public bool? IsArrowVisible
        {
            get { return (bool?)GetValue(IsArrowVisibleProperty); }
            set { SetValue(IsArrowVisibleProperty, value); }
        }

        public Color ArrowColor
        {
            get { return (Color)GetValue(ArrowColorProperty); }
            set { SetValue(ArrowColorProperty, value); }
        }

        private void OnHeaderTapped(object sender, EventArgs e)
        {
            // Handlers run before the flip, so they still see the old value; for example, if
            // IsExpanded is false, handlers read false, and the flip to true then expands the
            // content.
            HeaderTapped?.Invoke(this, e);
            IsExpanded = !IsExpanded;
        }

        private void ExpandableView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsArrowVisible):
                    // When the value is null the arrow is left unchanged.
                    if (IsArrowVisible.HasValue)
                        ExpandableArrow.IsVisible = IsArrowVisible.Value;
                    break;
            }
        }
    }
}
