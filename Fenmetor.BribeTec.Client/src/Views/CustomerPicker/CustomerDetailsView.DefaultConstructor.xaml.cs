/*
 * Supplies the parameterless constructor of the customer details page, a content page compiled
 * from its XAML at build time and typed to a customer details view model through the view
 * interface; constructing it only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Client.Controls;
using Fenmetor.BribeTec.Client.Core.Data;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Views.ImageViewer;
using Fenmetor.BribeTec.Client.Views.DialogFormViews;
using Fenmetor.BribeTec.Client.Core.Data.Constants;
using Fenmetor.BribeTec.Client.Core.Interfaces.Repositories;
using QuestionType = Fenmetor.BribeTec.Client.Core.Data.QuestionType;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
	/// <summary>
	/// Customer Details view 
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomerDetailsView : BaseContentPage, IView<CustomerDetailsViewModel>
	{
		#region Constructors & Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomerDetailsView"/> class
		/// </summary>
		public CustomerDetailsView()
		{
			// Builds the page's element tree from the XAML, so named elements stay unset until
			// this call has run.
			this.InitializeComponent();
		}

		#endregion
	}
}
