/*
 * Shows one stored document and acts on it through the API service, the file helpers and the
 * device helper. Navigation first hands over the document from the list. On arrival, but not on
 * back navigation, the record and its category name are reloaded and a view event is logged. Files
 * ending in .eml are then downloaded, parsed with MimeKit and split into header fields, a body and
 * attachment files. Open and delete run under the busy flag, and each change to the busy flag or
 * the document re-evaluates both commands on the main thread. A successful delete navigates back
 * with a reload flag.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;
using MimeKit;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Documents
{
    /// <summary>
    /// One company document. A stored e-mail (.eml) is downloaded and shown as a message: sender,
    /// recipients, subject, body and attachments (an attachment opens in the device viewer). Any
    /// other document opens in the device viewer from its download link. The document can also
    /// be deleted.
    /// </summary>
    public class DocumentDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared case-insensitively with the original file name, so a file ending in .EML also
        /// counts as an e-mail.
        /// </summary>
        private const string EmailExtension = ".eml";

        private readonly IFileHelper _fileHelper;
        private readonly IEmlFileHelper _emlFileHelper;
        private readonly IDeviceHelper _deviceHelper;
        private readonly IFormatSource _dateTimeFormatSource;
        private EFile _document;
        private string _categoryName;
        private string _subject;
        private string _from;
        private string _to;
        private string _cc;
        private string _sentDate;
        private HtmlWebViewSource _emailBody;
        /// <summary>
        /// Starts empty so the view has a list to bind before any e-mail loads; LoadEmailAsync
        /// replaces it whole.
        /// </summary>
        private ObservableCollection<DocumentAttachment> _attachments = new ObservableCollection<DocumentAttachment>();
        /// <summary>
        /// Set only by LoadEmailAsync, and kept after loading.
        /// </summary>
        private MimeMessage _message;

        public DocumentDetailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IFileHelper fileHelper,
            IEmlFileHelper emlFileHelper,
            ITranslator translator,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IDeviceHelper deviceHelper)
            : base(navigationService, navigationStore, managerService, null, translator, telemetryService, dialogService)
        {
            _fileHelper = fileHelper;
            _emlFileHelper = emlFileHelper;
            _deviceHelper = deviceHelper;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            Category = CategoryType.Customer;

            // A generic Command so the tapped attachment arrives as the parameter; the command
            // does not await the async lambda's task.
            DocumentSelectedCommand = new Command<DocumentAttachment>(async attachment => await ExecuteDocumentSelectedCommand(attachment).ConfigureAwait(false));
            // Open is offered only for documents that are not e-mails, since an e-mail is shown in
            // place; both commands stay disabled while busy or while no document is set.
            OpenDocumentCommand = new AsyncCommand(ExecuteOpenDocumentCommand, () => Document != null && !IsEmail && !IsBusy);
            DeleteCommand = new AsyncCommand(ExecuteDeleteCommand, () => Document != null && !IsBusy);
        }

        public Command<DocumentAttachment> DocumentSelectedCommand { get; }

        public AsyncCommand OpenDocumentCommand { get; }

        public AsyncCommand DeleteCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.Details;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DocumentsEmails;

        public EFile Document
        {
            get => _document;
            set
            {
                // Only an actual change refreshes IsEmail, CreateDate and the commands; assigning
                // the same document again does nothing.
                if (SetProperty(ref _document, value))
                {
                    OnPropertyChanged(nameof(IsEmail));
                    OnPropertyChanged(nameof(CreateDate));
                    RefreshCommands();
                }
            }
        }

        public bool IsEmail => Document?.OriginalFileName?.EndsWith(EmailExtension, StringComparison.OrdinalIgnoreCase) ?? false;

        /// <summary>
        /// Formatted with the default DateTime format; null while no document is set.
        /// </summary>
        public string CreateDate => Document == null ? null : Document.CreateDate.ToString(_dateTimeFormatSource.GetFormat());

        public string CategoryName
        {
            get => _categoryName;
            set => SetProperty(ref _categoryName, value);
        }

        public string Subject
        {
            get => _subject;
            set => SetProperty(ref _subject, value);
        }

        public string From
        {
            get => _from;
            set => SetProperty(ref _from, value);
        }

        public string To
        {
            get => _to;
            set => SetProperty(ref _to, value);
        }

        public string Cc
        {
            get => _cc;
            set => SetProperty(ref _cc, value);
        }

        public string SentDate
        {
            get => _sentDate;
            set => SetProperty(ref _sentDate, value);
        }

        /// <summary>
        /// The message body for the web view (the HTML part, else the text part).
        /// </summary>
        public HtmlWebViewSource EmailBody
        {
            get => _emailBody;
            set => SetProperty(ref _emailBody, value);
        }

        public ObservableCollection<DocumentAttachment> Attachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            // The cached customer context supplies the selected account used in the view telemetry
            // event.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            // Without a document parameter, Document stays null and OnNavigatedToAsync returns at
            // once.
            if (navigationParameters.TryGetValue("document", out EFile document))
            {
                Document = document;
                Title = document.Name;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // On back navigation the state already loaded is kept, so coming back to this page
            // does not reload or download again.
            if (Document == null || navigationParameters.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The stored record is read again: the list may be older than the document.
                Document = await ManagerService.GetEfile(Document.Id).ConfigureAwait(false) ?? Document;
                // The title follows the reloaded record, whose name may differ from the list
                // item's.
                Title = Document.Name;

                var documentTypes = await ManagerService.GetDocumentTypes().ConfigureAwait(false);
                // The type id is turned into a string to compare with the document's CategoryId;
                // no types, or no match, leaves CategoryName null.
                CategoryName = documentTypes?.FirstOrDefault(x => x.Id.ToString() == Document.CategoryId)?.Description;

                TelemetryService.TrackActionEvent(new ViewDocumentsEmailsTelemetryAction(Document.Id, Document.OriginalFileName, Context?.SelectedAccount?.Id, CategoryName));

                // IsEmail is checked against the reloaded record's file name.
                if (IsEmail)
                {
                    await LoadEmailAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the reload, the category lookup or the e-mail loading is logged
                // and reported with one generic message; finally still clears the busy flag.
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // Both commands check IsBusy in their can-execute test, so they are re-evaluated once
            // the base call finishes, on the main thread where the bound buttons live;
            // ContinueWith runs even if the base task fails.
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(RefreshCommands));
        }

        /// <summary>
        /// Downloads the .eml file (the helper saves it under its original file name in the
        /// download folder), reads the message and writes each attachment out for viewing.
        /// </summary>
        private async Task LoadEmailAsync()
        {
            // Both the download result and the file's presence are checked; if either fails, the
            // download error is shown and the e-mail fields stay empty.
            var downloaded = await _emlFileHelper.DownloadEmlFile(GetDownloadUrl()).ConfigureAwait(false);
            var path = _fileHelper.GetDownloadFilePath(Document.OriginalFileName);
            if (!downloaded || !File.Exists(path))
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("DocumentDownloadErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                return;
            }

            _message = await MimeMessage.LoadAsync(path).ConfigureAwait(false);
            Subject = _message.Subject;
            From = _message.From?.ToString();
            To = _message.To?.ToString();
            Cc = _message.Cc?.ToString();
            // The sent date is converted to device local time before it is formatted with the
            // date-and-time format.
            SentDate = _message.Date.LocalDateTime.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.DateAndTime));
            EmailBody = new HtmlWebViewSource
            {
                Html = _message.HtmlBody ?? $"<pre>{System.Net.WebUtility.HtmlEncode(_message.TextBody ?? string.Empty)}</pre>"
            };

            var attachments = new ObservableCollection<DocumentAttachment>();
            foreach (var attachment in _message.Attachments)
            {
                var documentAttachment = new DocumentAttachment
                {
                    FileName = (attachment as MimePart)?.FileName ?? attachment.ContentType?.Name,
                    Description = attachment.ContentType?.MimeType
                };
                // Written out while loading, so selecting the attachment later only opens the file
                // by its FileName.
                _fileHelper.WriteFileStream(attachment, documentAttachment);
                attachments.Add(documentAttachment);
            }

            // Assigned in one step, so the view gets one change notification rather than one per
            // attachment.
            Attachments = attachments;
        }

        private Task ExecuteDocumentSelectedCommand(DocumentAttachment attachment)
        {
            if (attachment == null)
            {
                return Task.CompletedTask;
            }

            // Looks the file up by attachment name in the download folder and opens it with its
            // MIME type.
            _fileHelper.ShowDocumentFile(_fileHelper.GetDownloadFilePath(attachment.FileName), attachment.Description);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A download token is asked for first; the document then opens from its download link.
        /// </summary>
        private async Task ExecuteOpenDocumentCommand()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The token is only checked for null; the address opened comes from the document's
                // download link.
                var token = await ManagerService.GetEfileDownloadLink(Document.ParseId().ToString()).ConfigureAwait(false);
                var url = GetDownloadUrl();
                if (token == null || string.IsNullOrEmpty(url))
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("DocumentDownloadErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                await _deviceHelper.OpenUrl(url).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("DocumentDownloadErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task ExecuteDeleteCommand()
        {
            // Asked before the busy flag is set, so declining leaves the busy state and the
            // commands untouched.
            var confirmed = await DialogService.ConfirmAsync(
                Translator.Translate("PleaseConfirmTitle"),
                string.Format(Translator.Translate("DeleteDocumentConfirmationMessage"), Document.Name),
                Translator.Translate("Yes"),
                Translator.Translate("No")).ConfigureAwait(false);
            if (!confirmed)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The timestamp makes the delete apply only to the version shown here.
                var deleted = await ManagerService.DeleteEfile(Document.Id, Document.Timestamp).ConfigureAwait(false);
                // A false result shows the delete error and stays on this page.
                if (!deleted)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("DeleteDocumentErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                TelemetryService.TrackActionEvent(new DeleteDocumentsEmailsTelemetryAction(Document.Id, CategoryName, Document.OriginalFileName));
                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("DeleteDocumentSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                // Goes back with reload set to true, so the previous page is told to load again
                // after the delete.
                await NavigationService.NavigateBackAsync(new NavigationParameters { { "reload", true } }, true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("DeleteDocumentErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The href of the first link with the e-file download relation, or null if the document,
        /// its links or such a link is missing.
        /// </summary>
        private string GetDownloadUrl() => Document?.Links?.FirstOrDefault(l => l.Rel == RelEnum.EfileDownload)?.Href;

        /// <summary>
        /// Called by the Document setter and after every busy change.
        /// </summary>
        private void RefreshCommands()
        {
            OpenDocumentCommand?.ChangeCanExecute();
            DeleteCommand?.ChangeCanExecute();
        }
    }
}
