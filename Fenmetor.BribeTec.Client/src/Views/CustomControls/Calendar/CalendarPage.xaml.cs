/*
 * Shows a caller-supplied calendar control inside a popup and closes the popup when the done label
 * is tapped. The calendar is added to the layout only once the page has appeared: after the
 * appearing animation ends, or at once on appearing when animation is off for the page or the
 * platform. A guard stops repeat appearances from adding the calendar or the tap handler twice.
 */
namespace Fenmetor.BribeTec.Client.Views.CustomControls.Calendar
{
    using System;
    using System.Linq;

    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPage : PopupPage
    {
        private CustomCalendar _calendar;

        private IPopupPlatform _popupPlatform;

        public bool AnimationEnabled { get; set; } = true;

        public CalendarPage(CustomCalendar calendar)
        {
            InitializeComponent();
            _calendar = calendar;
        }

        public Command DoneCommand { get; set; }

        public CustomCalendar Calendar => _calendar;

        /// <summary>
        /// Resolved through the dependency service on first use and cached after that.
        /// </summary>
        private IPopupPlatform PopupPlatform
        {
            get
            {
                if (_popupPlatform == null)
                {
                    _popupPlatform = DependencyService.Get<IPopupPlatform>();
                }

                return _popupPlatform;
            }
        }

        protected override void OnAppearingAnimationEnd()
        {
            InitializeCalendarContent();
            base.OnAppearingAnimationEnd();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // With animation off, no animation-end call can be relied on to add the calendar, so
            // it is added here.
            if (!this.AnimationEnabled || !this.PopupPlatform.IsSystemAnimationEnabled)
            {
                InitializeCalendarContent();
            }                
        }

        private void InitializeCalendarContent()
        {
            // Both appearance paths may reach this method, so a calendar already in the layout
            // also means the tap handler is already attached.
            if (CalendarParentLayout.Children.Contains(this.Calendar))
            {
                return;
            }

            CalendarParentLayout.Children.Add(this.Calendar);

            var tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Pops the top page of the popup stack.
                PopupNavigation.Instance.PopAsync();
            };

            this.DoneLabel.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
