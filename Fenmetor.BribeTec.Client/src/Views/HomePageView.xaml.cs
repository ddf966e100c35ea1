/*
 * Sizes the home page's buttons, logo and title font from the page size, rewriting page resources
 * on every layout size change.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;

using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

using System;
namespace Fenmetor.BribeTec.Client.Views
{
    /// <summary>
	/// Представление домашней страницы
    /// </summary>
    public partial class HomePageView : BaseContentPage, IView<HomePageViewModel>
    {
        /// <summary>
        /// Контруктор
        /// </summary>
        /// <param name="baseViewServiceProvider"></param>
        public HomePageView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Half the width times a third: 800 gives 132.
            var margin = (int) (width * 0.5 * 0.33);

            // Three eighths of the width: 800 gives 300; the offset below reads it back, so it is
            // set first.
            Resources["MobileButtonSize"] = (int) ((width * 0.75 * 0.5));

            Resources["MobileButtonsOffset"] = (int) ((int) Resources["MobileButtonSize"] / 3.0);

            // Clamps the margin to the tablet button limits, which must exist as int resources.
            Resources["TabletButtonSize"] = (int) Math.Min(Math.Max(margin, (int) Resources["MinimumTabletButtonSize"]),
                (int) Resources["MaximumTabletButtonSize"]);

            var logoWidth = (int) (width * 0.1);

            // Also capped at a third of the height; the double arithmetic stores a double here.
            Resources["TabletLogoSize"] = Math.Max(Math.Min(Math.Min(logoWidth, height / 3.0), (int)Resources["MaximumTabletButtonSize"]), (int)Resources["MinimumTabletButtonSize"]);

            // Four percent of the width, clamped to the title limits.
            Resources["TabletCenterTitleFont"] = (int) Math.Min(
                Math.Max((int) (width * 0.04), (int) Resources["MinimumTabletCenterTitleSize"]),
                (int) Resources["MaximumTabletCenterTitleSize"]);
        }

        /// <summary>
        /// Получает или задает модель представления
        /// </summary>
        public new HomePageViewModel ViewModel
        {
            // Null when the binding context is another type.
            get => BindingContext as HomePageViewModel;
            set => BindingContext = value;
        }
    }
}
