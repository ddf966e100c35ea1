/*
 * Calendar control built on CalendarViewBase that loads its XAML layout and exposes one bindable
 * string, CalendarViewType, that XAML bindings or styles can set.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;



namespace Fenmetor.BribeTec.Client.Views.CustomControls.Calendar

{
	public partial class CalendarInventoryView : CalendarViewBase

	{

		/// <summary>
		/// No default value is given, so CalendarViewType reads null until it is set.
		/// </summary>
		public static readonly BindableProperty CalendarViewTypeProperty = BindableProperty.Create("CalendarViewType", typeof(string), typeof(CalendarInventoryView));



		public CalendarInventoryView()

		{

			InitializeComponent();

		}



		public string CalendarViewType

		{

			get { return (string)GetValue(CalendarViewTypeProperty); }

			set { SetValue(CalendarViewTypeProperty, value); }

		}

	}

}
