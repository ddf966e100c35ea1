/*
 * A cell that exposes bindable Text and IsSelected values, so each row's label and selected state
 * can be bound from its item; the layout comes from the paired XAML, compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.PromptDialog
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	[ExcludeFromCodeCoverage]
	public partial class LanguagePickerItemViewCell : ViewCellTransparent
	{
		/// <summary>
		/// Binds one way by default, so the source value flows into the cell and is never written
		/// back; unset, it reads as null.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			propertyName: "Text",
			returnType: typeof(string),
			declaringType: typeof(LanguagePickerItemViewCell),
			defaultValue: default(string),
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Defaults to false, so an unbound row shows as not selected.
		/// </summary>
		public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
			propertyName: "IsSelected",
			returnType: typeof(bool),
			declaringType: typeof(LanguagePickerItemViewCell),
			defaultValue: false,
			defaultBindingMode: BindingMode.OneWay);

		public LanguagePickerItemViewCell ()
		{
			// Builds the XAML layout; it must run before any named child element is used.
			InitializeComponent ();
		}

		/// <summary>
		/// Goes through GetValue and SetValue, so bindings and change notifications see every
		/// write.
		/// </summary>
		public string Text {
			get { return (string)GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

		public bool IsSelected {
			get { return (bool)GetValue (IsSelectedProperty); }
			set { SetValue (IsSelectedProperty, value); }
		}
	}
}
