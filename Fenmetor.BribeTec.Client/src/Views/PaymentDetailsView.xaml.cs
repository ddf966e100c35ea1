/*
 * A Xamarin.Forms page whose markup is compiled at build time, exposing its binding context as a
 * typed payment details view model.
 */
namespace Fenmetor.BribeTec.Client.Views
{
  using Fenmetor.BribeTec.Client.Core.ViewModels;
  using Fenmetor.BribeTec.Client.Views.Pages;
  using Fenmetor.BribeTec.Common;
  using Fenmetor.BribeTec.Common.Services;
  using Xamarin.Forms.Xaml;

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PaymentDetailsView : BaseContentPage, IView<PaymentDetailsViewModel>
  {
    public PaymentDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
    {
      // Builds the elements declared in the XAML.
      InitializeComponent();
    }

    #region IView implementation

    public PaymentDetailsViewModel ViewModel
    {
      // Yields null rather than throwing when the binding context is unset or of another type.
      get { return BindingContext as PaymentDetailsViewModel; }
      set { BindingContext = value; }
    }
    #endregion
  }
}
