/*
 * Shows the expense inquiry page, building its controls from compiled markup and keeping its view
 * model in the page's binding context so that markup bindings and code share one object.
 */
namespace Fenmetor.BribeTec.Client.Views.ExpenseInquiry {
    using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
    using Fenmetor.BribeTec.Client.Views.Pages;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.Services;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ExpenseInquiryView : BaseContentPage, IView<ExpenseInquiryViewModel>, IDisposableExtended, System.IDisposable {
        public ExpenseInquiryView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider) {
            // Builds the controls declared in the page's markup; without it the page would show
            // nothing.
            InitializeComponent();
        }
        
        public ExpenseInquiryViewModel ViewModel {
            // The "as" cast returns null rather than throwing when the binding context is unset or
            // holds another type.
            get { return BindingContext as ExpenseInquiryViewModel; }
            set { BindingContext = value; }
        }
    }
}
