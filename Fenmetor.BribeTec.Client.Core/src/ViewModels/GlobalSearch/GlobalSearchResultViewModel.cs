/*
 * Shows one help search result chosen on the search page and collects a thumbs-up or thumbs-down
 * on it. On navigation it reads the chosen SearchEntry from the parameters, exposes its Link as
 * Url and derives ArticleId from its Guid. The two feedback commands then send that ArticleId to
 * the help service and record a telemetry action. Feedback therefore depends on
 * OnNavigatingToAsync having run first, because ArticleId stays null until then.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.GlobalSearch
{
    public class GlobalSearchResultViewModel : BaseViewModel
    {
        private readonly IGlobalHelpService _globalHelpService;
        
        #region fields

        private string _url = null;
        private string _articleId;
        private SearchEntry _searchEntry = null;
        private bool _isMessageVisible;
        private bool _isLoading;
        #endregion

        #region commands

        public AsyncCommand PositiveFeedbackCommand { get; private set; }

        public AsyncCommand NegativeFeedbackCommand { get; private set; }

        #endregion

        #region ctor
        public GlobalSearchResultViewModel(INavigationService navigationService, INavigationStore navigationStore,
            IApiService managerService, IToastMessageHelper toastMessageHelper, IGlobalHelpService globalHelpService, ITelemetryService telemetryService, IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, null, telemetryService, dialogService)
        {
            Title = "Help";
            Category = CategoryType.Help;
            _globalHelpService = globalHelpService;

            // Both commands wrap private methods that differ only in the flag passed to
            // SendFeedback and the text logged to telemetry.
            PositiveFeedbackCommand = new AsyncCommand(() => ExecutePositiveFeedbackCommand());
            NegativeFeedbackCommand = new AsyncCommand(() => ExecuteNegativeFeedbackCommand());

            // Starts with the thank-you message hidden and the page marked as loading; the
            // feedback commands are the only code here that changes IsMessageVisible.
            IsMessageVisible = false;
            IsLoading = true;
        }
        
        #endregion

        #region TelemetryEvents

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.GlobalSearchResultPageVisited;

        #endregion

        #region properties

        public bool IsMessageVisible
        {
            get => _isMessageVisible;
            set => SetProperty(ref _isMessageVisible, value);
        }
        
        private async Task ExecutePositiveFeedbackCommand()
        {
            // The message is shown before the service call is awaited, so the user sees it at
            // once; telemetry is recorded only after SendFeedback completes, so if that call
            // throws, no action is tracked.
            IsMessageVisible = true;
            await _globalHelpService.SendFeedback(ArticleId, true).ConfigureAwait(false);

            TelemetryService.TrackActionEvent(new SendFeedbackGlobalSearchTelemetryAction(ArticleId, "True"));
        }

        private async Task ExecuteNegativeFeedbackCommand()
        {
            IsMessageVisible = true;
            await _globalHelpService.SendFeedback(ArticleId, false).ConfigureAwait(false);
            
            // The feedback value is logged as the text "False" rather than a bool, matching the
            // "True" used by the positive command.
            TelemetryService.TrackActionEvent(new SendFeedbackGlobalSearchTelemetryAction(ArticleId, "False"));
        }
        
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        public string ArticleId       
        { 
            get => _articleId;
            set => SetProperty(ref _articleId, value);
        }
        public SearchEntry SearchEntry
        {
            get => _searchEntry;
            set => SetProperty(ref _searchEntry, value);
        }
        
        /// <summary>
        /// Posts SetIsBusy to the UI thread and does not wait for it, so the returned task can
        /// finish before the busy state has changed.
        /// </summary>
        public async Task SetBusy(bool busy)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await SetIsBusy(busy);
            });
        }
        
        public override Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // The key must match the one GlobalSearchViewModel uses when navigating here; if it is
            // absent or null, Url and ArticleId keep their previous values.
            if (navigationParameters.TryGetValue("SelectedItemSearchEntry", out SearchEntry searchEntry))
            {
                SearchEntry = searchEntry;
                if(SearchEntry != null)
                {
                    Url = SearchEntry.Link;
                    // ArticleId is the text after the last "p=" in the Guid: for "abc?p=42" the
                    // split gives "abc?" and "42", and "42" is taken; with no "p=" the whole Guid
                    // becomes the id.
                    string[] urlArray = Regex.Split(SearchEntry.Guid, "p=");
                    ArticleId = urlArray[urlArray.Length - 1];
                }
            }
            
            return base.OnNavigatingToAsync(navigationParameters);
        }
        #endregion
    }
}
