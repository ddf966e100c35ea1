/*
 * Code-behind for a document details page that fills its labels from the current localization
 * resources and shows its action bar only for a DocumentDetailsViewModel in one of the listed view
 * modes. A delete tap toggles a confirmation view, and a delayed reset hides it again; a version
 * counter lets only the newest tap's reset apply. Confirming the delete shows a localized
 * notification.
 */
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.Models;
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Resources.Services;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    /// <summary>
    /// View for displaying document details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentDetailsView : BaseContentPage, IView<DocumentDetailsViewModel>
    {

        /// <summary>
        /// True while the delete confirmation is shown; each tap flips it and the delayed reset
        /// clears it.
        /// </summary>
        private bool deleteMode;
        /// <summary>
        /// Incremented on every delete tap; each pending delay compares its captured value with it
        /// so older taps skip their reset. Example: taps at 0 ms and 1000 ms capture 1 and 2; at
        /// 1500 ms the first sees 2 and returns, and at 2500 ms the second hides the confirmation.
        /// </summary>
        private int deleteTapVersion;
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentDetailsView"/> class.
        /// </summary>
        public DocumentDetailsView()
        {
            InitializeComponent();

            // Starts hidden so the confirmation appears only after a delete tap.
            tbvDelete.IsVisible = false;
            // If the binding context is not yet a DocumentDetailsViewModel, UpdateActionBar hides
            // the bar.
            UpdateActionBar(this.BindingContext as BaseViewModel);
        }

        protected override void UpdatePage(PropertyChangedEventArgs? e, BaseViewModel? viewModel)
        {
        }
        protected override void UpdateTexts(PropertyChangedEventArgs? e, BaseViewModel? viewModel)
        {
            // Every label is read again from LocalizationResourceManager.Current each time this
            // runs, so the texts match the current resources.
            lblNameLabel.Text = LocalizationResourceManager.Current["DocumentNameLabel"];
            lblDescriptionLabel.Text = LocalizationResourceManager.Current["DocumentDescriptionLabel"];
            lblDateLabel.Text = LocalizationResourceManager.Current["DocumentDateLabel"];
            lblAuthorLabel.Text = LocalizationResourceManager.Current["DocumentAuthorLabel"];
            lblFileTitleLabel.Text = LocalizationResourceManager.Current["DocumentTitleLabel"];
            lblFileDescriptionLabel.Text = LocalizationResourceManager.Current["DocumentSummaryLabel"];
            lblAttachmentNameLabel.Text = LocalizationResourceManager.Current["DocumentAttachmentNameLabel"];
            lblAttachmentDescriptionLabel.Text = LocalizationResourceManager.Current["DocumentAttachmentSummaryLabel"];
            lblAttachmentsPlural.Text = LocalizationResourceManager.Current["DocumentAttachmentsPluralLabel"];
            lblAttachmentsSingular.Text = LocalizationResourceManager.Current["DocumentAttachmentsSingularLabel"];
        }

        protected override void UpdateActionBar(BaseViewModel? viewModel)
        {
            // The bar receives the view model and has Cancel disabled before the type check, so
            // both happen even when the bar ends up hidden.
            ActionBarContainer.UpdateViewModel(viewModel);
            ActionBarContainer.DisableCommandButton(CommandButtonCategory.Cancel, true);

            // A null or differently typed view model hides the bar.
            if (!(viewModel is DocumentDetailsViewModel typeViewModel))
            {
                ActionBarContainer.IsVisible = false;
                return;
            }

            // Each listed mode shows the bar; only a mode outside this list reaches default and
            // hides it.
            switch (typeViewModel.ViewMode)
            {
                case DocumentDetailsViewMode.View:
                    ActionBarContainer.IsVisible = true;
                    break;
                case DocumentDetailsViewMode.Edit:
                    ActionBarContainer.IsVisible = true;
                    break;
                case DocumentDetailsViewMode.ViewMyDocument:
                    ActionBarContainer.IsVisible = true;
                    break;
                case DocumentDetailsViewMode.EditMyDocument:
                    ActionBarContainer.IsVisible = true;
                    break;
                case DocumentDetailsViewMode.CreateNew:
                    ActionBarContainer.IsVisible = true;
                    break;
                case DocumentDetailsViewMode.CreateNewMyDocument:
                    ActionBarContainer.IsVisible = true;
                    break;
                default:
                    ActionBarContainer.IsVisible = false;
                    break;
            }

        }

        protected override void UpdateModel(PropertyChangedEventArgs? e, BaseViewModel? viewModel)
        {
            // The title is set only for a DocumentDetailsViewModel; for other view models the page
            // is left unchanged.
            if (!(viewModel is DocumentDetailsViewModel typeViewModel))
            {
                return;
            }
            ShowTitle = true;
            TitleContainer.UpdateText(LocalizationResourceManager.Current["DocumentTitleLabel"]);

        }

        protected override void Hook(BaseViewModel? viewModel)
        {
            // base.Hook runs for any view model, before the type check.
            base.Hook(viewModel);
            if (!(viewModel is DocumentDetailsViewModel typeViewModel))
                return;
        }

        protected override void UnHook(BaseViewModel? viewModel)
        {
            // Unlike Hook, base.UnHook is reached only for a DocumentDetailsViewModel.
            if (!(viewModel is DocumentDetailsViewModel typeViewModel))
                return;
            base.UnHook(viewModel);
        }



        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Event Handler")]
        private async void DeleteTapped(object sender, EventArgs? e)
        {
            if (!(BindingContext is DocumentDetailsViewModel viewModel))
            {
                return;
            }

            // Flips deleteMode and shows the confirm overlay, then after 1500 ms resets both to
            // hidden. Only the reset of the latest tap is applied.
            var version = ++deleteTapVersion;
            // A second tap inside the 1500 ms window turns deleteMode from true to false and so
            // hides the confirmation at once.
            var isvisible = !deleteMode;
            deleteMode = isvisible;
            tbvDelete.IsVisible = isvisible;
            // The overlay is shown on every tap, whatever isvisible is.
            tbvDelete.ShowOverlay(true);
            await Task.Delay(1500);
            // A newer tap has replaced this one, and its own delay will do the reset.
            if (version != deleteTapVersion)
            {
                return;
            }
            deleteMode = false;
            tbvDelete.IsVisible = false;
        }

        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Event Handler")]
        private async void OnDeleteFile(object sender, EventArgs? e)
        {
            // Ignored unless the page is bound to a DocumentDetailsViewModel.
            if (!(BindingContext is DocumentDetailsViewModel viewModel))
            {
                return;
            }

            // No call is made on the view model here; the only effect is a notification with the
            // localized SnackbarDeveloperArea text.
            var display = LocalizationResourceManager.Current["SnackbarDeveloperArea"];
            await ShowNotification(display);
        }
    }
}
