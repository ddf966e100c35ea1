/*
 * Builds the booking details page and binds its named controls to a
 * BusinessLoungeBookingDetailsViewModel in code. InitializeComponent must run first, because the
 * named controls must exist before SetBinding is called on them. Boolean view-model flags set
 * visibility and opacity through ValueConverter, which wraps a lambda as a one-way converter.
 */
#pragma warning disable RECS0108 // Warns about static fields in generic types
using System;
using System.Globalization;

using Xamarin.Forms;

using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Core.Utils.Controls;
using Fenmetor.BribeTec.Client.Resources.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
	public partial class BusinessLoungeBookingDetailsView : BaseContentPage, IView<BusinessLoungeBookingDetailsViewModel>, IDisposableExtended, IDisposable
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public BusinessLoungeBookingDetailsView()
		{
			InitializeComponent();

			// Each time the page appears, the comment list is set to the Comments collection that
			// ViewModel holds at that moment.
			Appearing += (s, e) =>
			{
				Comments.ItemsSource = ViewModel.Comments;
			};

			// The {0:0} format drops decimals by rounding, so a Quantity.Value of 2.6 shows as 3.
			QuantityValue.SetBinding(Label.TextProperty, "Quantity.Value", stringFormat: "{0:0}");
			CurrencySymbol.SetBinding(StyleableLabel.CurrencySymbolProperty, nameof(BusinessLoungeBookingDetailsViewModel.CurrencySymbol));
			TotalPriceValue.SetBinding(Label.TextProperty, nameof(BusinessLoungeBookingDetailsViewModel.FormatPrice),
				converter: new ValueConverter(format => string.Format(AppResources.PriceFormat, format)));
			TotalPriceValue.SetBinding(StyleableLabel.PriceProperty, nameof(BusinessLoungeBookingDetailsViewModel.Total));
			// Opacity is 0 while the total is changing and 1 otherwise. A null or non-bool value
			// counts as not changing.
			TotalPrice.SetBinding(VisualElement.OpacityProperty, nameof(BusinessLoungeBookingDetailsViewModel.TotalPriceIsChanging),
				converter: new ValueConverter(isChanging => isChanging is bool changing && changing ? 0d : 1d));
			// Shown unless IsCommentsView is exactly true, so null or a non-bool value leaves it
			// visible.
			Comment.SetBinding(VisualElement.IsVisibleProperty, nameof(BusinessLoungeBookingDetailsViewModel.IsCommentsView),
				converter: new ValueConverter(isCommentsView => !(isCommentsView is bool commentsView && commentsView)));
			TotalPrice.SetBinding(VisualElement.IsVisibleProperty, nameof(BusinessLoungeBookingDetailsViewModel.IsCommentsCollectionEmpty));
			// Form uses the inverse of the flag that drives TotalPrice, so true shows TotalPrice
			// and hides Form, and false does the reverse.
			Form.SetBinding(VisualElement.IsVisibleProperty, nameof(BusinessLoungeBookingDetailsViewModel.IsCommentsCollectionEmpty),
				converter: new ValueConverter(isEmpty => !(isEmpty is bool empty && empty)));
			Comments.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(BusinessLoungeBookingDetailsViewModel.Comments));
			ContinueButton.SetBinding(Button.CommandProperty, nameof(BusinessLoungeBookingDetailsViewModel.ContinueCommand));
			ContinueButton.SetBinding(VisualElement.IsVisibleProperty, nameof(BusinessLoungeBookingDetailsViewModel.IsCommentsView));
		}

		/// <summary>
		/// ConvertBack throws, so this converter only works in bindings that never write back to
		/// the view model.
		/// </summary>
		private sealed class ValueConverter : IValueConverter
		{
			private readonly Func<object, object> _convert;

			public ValueConverter(Func<object, object> convert)
			{
				_convert = convert;
			}

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value);

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
		}
	}
}
