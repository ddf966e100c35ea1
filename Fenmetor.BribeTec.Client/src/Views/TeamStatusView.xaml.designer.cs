namespace Fenmetor.BribeTec.Client.Views {
    
    
    public partial class TeamStatusView : global::Fenmetor.BribeTec.Client.Views.Pages.BaseContentPage, global::Fenmetor.BribeTec.Common.IView<global::Fenmetor.BribeTec.Client.Core.ViewModels.TeamStatusViewModel>, global::Fenmetor.BribeTec.Common.IDisposableExtended, global::System.IDisposable {
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TeamStatusView));
            EntrySearch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "EntrySearch");
            SortBy = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Fenmetor.BribeTec.Client.Views.CustomControls.CustomPicker>(this, "SortBy");
            SortByButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "SortByButton");
            GroupedEmployeeStatusList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "GroupedEmployeeStatusList");
        }
    }
}
