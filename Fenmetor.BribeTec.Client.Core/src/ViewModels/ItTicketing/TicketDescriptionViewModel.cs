/*
 * Shows the IT ticket's description as HTML, with its issue title, before the workflow form pages.
 * The field list, issue title and description come from the ticketing service's populated data.
 * Once the page is shown, the description is rewritten so that preview images pointing at
 * /attachments/ paths are replaced by base64 data URIs fetched through the API service, and the
 * result is placed in HtmlDescription. Continue hands the fields back to the ticketing service and
 * opens WorkflowViewModel with the same navigation item.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;

public class TicketDescriptionViewModel : BaseViewModel
{
    private readonly IItTicketingService _itTicketingService;
    private readonly IApiService _managerService;
    private readonly ItTicketingServiceData _itTicketingServiceData;
    private readonly List<UiFieldMetadata> _fields;
    private readonly string _selectedIssueTitle;
    /// <summary>
    /// Matches an img tag whose leading attributes use only the listed characters, followed by
    /// class="preview-image" and an /attachments/ src. For src="/attachments/ab/12.png",
    /// attachmentSource is "/attachments/ab/12.png" and pathToFile is "ab/12.png". A path
    /// containing any other character, such as "-" or "_", does not match at all.
    /// </summary>
    private readonly Regex _imagePathsRegex = new Regex("<img[a-zA-Z0-9\"'\\-\\.= ]* class=\"preview-image\" src=\"(?<attachmentSource>/attachments/(?<pathToFile>[a-zA-Z0-9/\\.]*))\"");
    private string _htmlDescription;

    public TicketDescriptionViewModel(INavigationService navigationService, INavigationStore navigationStore,
        IApiService managerService, IToastMessageHelper toastMessageHelper, IItTicketingService itTicketingService,
        ITranslator translatorService, ITelemetryService telemetryService, IDialogService dialogService)
        : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
    {
        Title = Translator.Translate("TicketDescription");
        _itTicketingService = itTicketingService;
        ContinueCommand = new Command(async () => await ExecuteContinueCommand().ConfigureAwait(false));
        _itTicketingServiceData = _itTicketingService.GetPopulatedData();
        // Both values are captured once; a null service result leaves the field list and the title
        // null.
        _fields = _itTicketingServiceData?.Fields;
        _selectedIssueTitle = _itTicketingServiceData?.ServiceRequestTypeName;
        _managerService = managerService;
    }

    public ICommand ContinueCommand { get; set; }
    
    public override TelemetryEventId TelemetryEventId => TelemetryEventId.ItTicketingDescription;

    public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ItTicketing;

    public List<UiFieldMetadata> Fields => _fields;

    public string SelectedIssueTitle => _selectedIssueTitle;

    /// <summary>
    /// Unlike the field list and title, Description is read from the service data on every access.
    /// </summary>
    public string Description => _itTicketingServiceData?.Description;

    public string HtmlDescription
    {
        get => _htmlDescription;
        set => SetProperty(ref _htmlDescription, value);
    }

    public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
    {
        await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

        if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
        {
            NavigationItem = navigationItem;
        }

        if (Category == CategoryType.Country || Category == CategoryType.Centre)
        {
            // Falls back to the Country context when no navigation item is available.
            Context = await GetCachedContext(NavigationItem?.Category ?? CategoryType.Country).ConfigureAwait(false);
        }
    }

    public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
    {
        await base.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);
        await SetIsBusy(true).ConfigureAwait(false);
        try
        {
            // A null Description makes Replace throw; the catch tracks it and leaves
            // HtmlDescription unchanged.
            HtmlDescription = await ProcessHtmlDescription(Description).ConfigureAwait(false);
        }
        catch(Exception e)
        {
            Telemetry.TrackError(e);
        }
        finally
        {
            await SetIsBusy(false).ConfigureAwait(false);
        }
    }

    private async Task<string> ProcessHtmlDescription(string description)
    {
        // Turns the double-escaped "&amp;nbsp;" back into the "&nbsp;" entity before matching.
        description = description.Replace("&amp;nbsp;", "&nbsp;");
        var matches = _imagePathsRegex.Matches(description);

        var stringBuilder = new StringBuilder(description);

        // Matches are edited from last to first so the Index of each earlier match stays valid.
        // Going forward, replacing a 20-character src with a longer data URI would shift every
        // later offset.
        for (var i = matches.Count - 1; i >= 0; i--)
        {
            var match = matches[i];

            try
            {
                var image = await LoadImage(match.Groups["pathToFile"].Value).ConfigureAwait(false);

                var sourceGroup = match.Groups["attachmentSource"];
                // The src value is removed before the null check, so an image that loads as null
                // leaves an empty src="" attribute.
                stringBuilder.Remove(sourceGroup.Index, sourceGroup.Length);
                if (image != null)
                {
                    // Every image is labelled image/png, whatever format its bytes actually are.
                    stringBuilder.Insert(sourceGroup.Index, "data:image/png;base64, " + Convert.ToBase64String(image));
                }
            }
            catch (Exception e)
            {
                // A failed download affects only its own image: nothing has been removed yet, so
                // the original src stays, and the loop moves on to the next match.
                Telemetry.TrackError(e);
            }
        }

        return stringBuilder.ToString();
    }

    private async Task<byte[]> LoadImage(string path)
    {
        return await _managerService.GetServiceRequestAttachment(path).ConfigureAwait(false);
    }

    private async Task ExecuteContinueCommand()
    {
        // The fields are the service's own, so none is copied: the empty range before the first
        // field only leaves the form's cursor at that field for the form pages.
        if (_fields != null && _fields.Count > 0)
        {
            _itTicketingService.UpdateCurrentFieldsData(new ObservableCollection<UiFieldMetadata>(_fields), 0, -1);
        }

        // Passing the same navigation item on lets the workflow pages keep its category and
        // context.
        var parameters = new NavigationParameters
        {
            {"navigationItem", NavigationItem}
        };

        await NavigationService.NavigateAsync<WorkflowViewModel>(parameters).ConfigureAwait(false);
    }
}
