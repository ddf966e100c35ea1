/*
 * Shows the ticket number produced by a successful IT ticket submission and offers a way back to
 * the category screen. On navigation it takes the "navigationItem" parameter, reads the ticket
 * number from its NavigationParameter, and for Country or Centre categories reloads the cached
 * context under the item's category. The back command navigates back to CategoryViewModel.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;

public class ConfirmationMessageViewModel : BaseViewModel
{
    private string _ticketNumber;

    public ConfirmationMessageViewModel(INavigationService navigationService, INavigationStore navigationStore,
        IApiService managerService, IToastMessageHelper toastMessageHelper, ITranslator translator,
        ITelemetryService telemetryService, IDialogService dialogService)
        : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
    {
        Title = Translator.Translate("TicketConfirmationMessage");

        // The command body awaits the navigation with ConfigureAwait(false), so anything after it
        // need not resume on the UI thread.
        BackToHomeCommand = new Command(async () => await ExecuteBackToHomeCommand().ConfigureAwait(false));
    }

    public ICommand BackToHomeCommand { get; set; }
    
    public override TelemetryEventId TelemetryEventId => TelemetryEventId.ItTicketingConfirmationMessage;
    
    public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ItTicketing;
 
    public string TicketNumber
    {
        get => _ticketNumber;
        set => SetProperty(ref _ticketNumber, value);
    }

    public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
    {
        await base.OnNavigatingToAsync(navigationParameters);
        if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
        {
            NavigationItem = navigationItem;
            // ConfirmationViewModel writes the ticket number into NavigationParameter before
            // navigating here; the null-conditional leaves TicketNumber null when the item is
            // null.
            TicketNumber = NavigationItem?.NavigationParameter;
        }
        
        // Only Country and Centre categories load a cached context, keyed by the navigation item's
        // own category.
        if (Category == CategoryType.Country || Category == CategoryType.Centre)
        {
            Context = await GetCachedContext(NavigationItem.Category).ConfigureAwait(false);
        }
    }

    private async Task ExecuteBackToHomeCommand() =>
        await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
}
