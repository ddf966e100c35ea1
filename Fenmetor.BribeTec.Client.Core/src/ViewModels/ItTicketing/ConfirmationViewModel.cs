/*
 * Final review step of an IT ticket: shows the populated ticket data and the location the ticket
 * is raised for, then submits it. On navigating, the location becomes the country context's title,
 * the name of the centre looked up by the context's location number, or otherwise the user's home
 * centre name. After arrival, a Centre ticket with no selected account in the customer context
 * redirects to the customer picker. Submission builds a request from ServiceData, stamps a
 * location number, stops when the serialized request exceeds a configured byte limit, and on a
 * returned ticket number moves to the confirmation message page; the busy flag gates the submit
 * button throughout.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;

public class ConfirmationViewModel : BaseViewModel
{
    private readonly IItTicketingService _itTicketingService;
    private readonly IConfiguration _configuration;
    private string _location;
    private bool _hasErrorOccurred;

    public ConfirmationViewModel(INavigationService navigationService, INavigationStore navigationStore,
        IApiService managerService, IToastMessageHelper toastMessageHelper,
        IItTicketingService itTicketingService, IDialogService dialogService, IConfiguration configuration,
        ITranslator translatorService, ITelemetryService telemetryService)
        : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
    {
        _itTicketingService = itTicketingService;
        _configuration = configuration;
        Title = Translator.Translate("TicketConfirmation");
        // ServiceData is read once, at construction, from the ticketing service, which holds what
        // the earlier ticketing pages filled in.
        ServiceData = _itTicketingService.GetPopulatedData();
        // CanExecute follows IsBusy; the SetIsBusy override raises ChangeCanExecute so the button
        // actually re-evaluates it.
        SubmitTicketCommand = new Command(async () => await ExecuteSubmitTicketCommand().ConfigureAwait(false),
            () => CanExecuteContinue);
    }
    
    public override TelemetryEventId TelemetryEventId => TelemetryEventId.ItTicketingConfirmation;

    public override  TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ItTicketing;
    public string ItTicketLocation
    {
        get => _location;
        set => SetProperty(ref _location, value);
    }
    
    public bool HasErrorOccurred
    {
        get => _hasErrorOccurred;
        set => SetProperty(ref _hasErrorOccurred, value);
    }
    
    public ItTicketingServiceData ServiceData { get; set; }
    public Command SubmitTicketCommand { get; set; }

    private bool CanExecuteContinue => !IsBusy;
    
    /// <summary>
    /// Re-read from configuration on every access. A missing or unparsable value yields 0, and
    /// since any serialized request is longer than 0 bytes, every submission then stops at the size
    /// check.
    /// </summary>
    private double MaxSamanageRequestSize
    {
        get
        {
            // double.TryParse uses the current culture; for example "1048576" gives a limit of
            // 1048576 bytes.
            if (double.TryParse(_configuration.GetString("maxSamangeRequestSize"), out var result))
            {
                return result;
            }

            return 0;
        }
    }

    public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
    {
        await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

        try
        {
            if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
            {
                NavigationItem = navigationItem;
            }

            if (Category == CategoryType.Country || Category == CategoryType.Centre)
            {
                Context = await GetCachedContext(NavigationItem.Category).ConfigureAwait(false);
                // Country uses the context title directly, while Centre needs an extra lookup by
                // location number; a null context or a null lookup result leaves the location
                // null.
                ItTicketLocation = Category == CategoryType.Country
                    ? Context?.Title
                    : (await ManagerService.GetCentreLocation(Context?.LocationNumber)
                        .ConfigureAwait(false))?.Name;
            }
            else
            {
                // Any category other than Country or Centre falls back to the signed-in user's
                // home centre.
                ItTicketLocation = ManagerService.User.HomeCentre?.Name;
            }
        }
        catch (Exception e)
        {
            // Failures are only tracked, so the page still opens with whatever location was set
            // before the exception.
            Telemetry.TrackError(e);
        }
    }

    public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
    {
        // A centre ticket needs a selected account (the customer context's), so the customer
        // picker opens first and is told which screen sent it.
        if (Category == CategoryType.Centre && string.IsNullOrEmpty((await GetCachedContext(CategoryType.Customer).ConfigureAwait(false)).SelectedAccount?.Id))
        {
            var parameters = new NavigationParameters
            {
                {"navigationItem", NavigationItem},
                {"navigationParameter", "ConfirmationViewModel"}
            };
            await NavigationService.NavigateAsync<CustomerPickerViewModel>(parameters).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// ContinueWith runs whether the base task succeeds or fails, then queues the CanExecute
    /// refresh onto the main thread. Awaiting the returned task waits only for that queueing, not
    /// for the UI update itself.
    /// </summary>
    protected override Task SetIsBusy(bool busy)
    {
        return base.SetIsBusy(busy).ContinueWith(task =>
        {
            Device.BeginInvokeOnMainThread(() => { SubmitTicketCommand?.ChangeCanExecute(); });
        });
    }

    private async Task ExecuteSubmitTicketCommand()
    {
        // Setting busy first disables the submit button, so a second tap cannot send a duplicate
        // request while this one runs.
        await SetIsBusy(true).ConfigureAwait(false);

        try
        {
            var serviceRequest = ServiceRequest.ToDto(ServiceData);
            // A present context supplies the location number; without one, the user's home centre
            // id is used.
            serviceRequest.LocationNumber = Context != null ? Context?.LocationNumber : ManagerService.User?.HomeCenterId;
            
            // The size is the UTF-8 byte count of the Newtonsoft JSON, so a character such as "é"
            // counts as 2 bytes. With a limit of 1000, a 1001-byte request sets HasErrorOccurred
            // and returns; the finally block still clears busy.
            var requestSize = System.Text.Encoding.UTF8.GetByteCount(JsonConvert.SerializeObject(serviceRequest)); 

            if (requestSize > MaxSamanageRequestSize)
            {
                HasErrorOccurred = true;
                return;
            }
      
            // A null or empty ticket number is treated as a failure and shows the generic error
            // dialog.
            var ticketNumber = await ManagerService.CreateServiceRequest(serviceRequest).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(ticketNumber))
            {
                if (NavigationItem != null)
                {
                    // The ticket number travels to ConfirmationMessageViewModel inside the shared
                    // navigation item, which reads it back from NavigationParameter; a null item
                    // reaches that page without a number.
                    NavigationItem.NavigationParameter = ticketNumber;
                }
                
                var parameters = new NavigationParameters
                {
                    {"navigationItem", NavigationItem}
                };

                await NavigationService.NavigateAsync<ConfirmationMessageViewModel>(parameters).ConfigureAwait(false);
            }
            else
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                    Translator.Translate("ErrorOccurred"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            // Any exception from building, sending or navigating is tracked and reported with the
            // same generic dialog as an empty ticket number.
            Telemetry.TrackError(e);
            await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                Translator.Translate("ErrorOccurred"),
                Translator.Translate("Ok")).ConfigureAwait(false);
        }
        finally
        {
            // Because this sits in finally, it also runs after the early return from the size
            // check.
            await SetIsBusy(false).ConfigureAwait(false);
        }
    }
}
