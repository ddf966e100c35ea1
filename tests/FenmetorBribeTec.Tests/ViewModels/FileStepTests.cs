/*
 * Tests the two file-step view models, for the amend-agreement flow and for the company log tasks,
 * each in a mandatory pass and an optional pass against navigation and dialog fakes. Each step
 * receives an onCompleted callback in its navigation parameters. The tests check that Continue is
 * enabled at once only when the file is optional, that it does nothing until a file is picked when
 * the file is required, and that the callback then receives the step's document. The navigation
 * fake is shared across both passes of a test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.ViewModels
{
    /// <summary>
    /// The file steps of the amend-agreement flows and of the company log tasks: a required file holds Continue back; the file reaches the caller's callback.
    /// </summary>
    [Collection("Forms")]
    public class FileStepTests
    {
        private readonly NavigationServiceFake _navigation = new NavigationServiceFake();
        private readonly DialogServiceFake _dialogs = new DialogServiceFake();
        private readonly RecordingUi _ui = new RecordingUi();

        public FileStepTests()
        {
            FormsPlatform.Init();
            _navigation.Contexts[ContextType.Centre] = new Location { Id = "1001" };
            _navigation.Contexts[ContextType.Customer] = new AccountContext(new Account { Id = "A1" }, new Contact());
        }

        /// <summary>
        /// Stands in for the user choosing a file by setting SingleFile directly; the file name is
        /// the only value set.
        /// </summary>
        private static void PickFile(FileFieldMetaData document) => document.FileValue.Value.SingleFile = new FileModel { FileName = "proof.pdf" };

        [Fact]
        public async Task AmendAgreementFileStepHoldsContinueForAMandatoryFileAndHandsTheFlowItsParameters()
        {
            // Each pass builds a fresh view model and resets the captured parameters, so the
            // second pass cannot see results from the first.
            foreach (var mandatory in new[] { true, false })
            {
                INavigationParameters completed = null;
                var agreement = new Agreement { BookingId = "B1" };
                var viewModel = new AmendAgreementAddFileViewModel(_navigation, NullObject.Of<INavigationStore>(), NullObject.Of<IApiService>(), _ui, new QuietTelemetry(), _dialogs);
                await viewModel.OnNavigatingToAsync(new NavigationParameters
                {
                    { "agreement", agreement },
                    { "isMandatory", mandatory },
                    { "onCompleted", new Action<INavigationParameters>(p => completed = p) },
                });

                // Continue starts enabled only when the file is optional.
                Assert.Equal(!mandatory, viewModel.ContinueCommand.CanExecute());
                if (mandatory)
                {
                    // Running Continue without the required file must not call the callback.
                    await viewModel.ContinueCommand.ExecuteAsync();
                    Assert.Null(completed);
                    PickFile(viewModel.Document);
                    Assert.True(viewModel.ContinueCommand.CanExecute());
                }

                await viewModel.ContinueCommand.ExecuteAsync();

                Assert.NotNull(completed);
                // The callback receives the same agreement object and the step's document under
                // "uploadedDocument". The callback itself is not passed on, and the step records
                // no back navigation across either pass.
                Assert.Same(agreement, completed["agreement"]);
                Assert.Same(viewModel.Document, completed["uploadedDocument"]);
                Assert.False(completed.ContainsKey("onCompleted"));
                Assert.Empty(_navigation.Backs);
            }
        }

        [Fact]
        public async Task LogTaskFileStepHoldsContinueForAMandatoryFileAndHandsTheFileBack()
        {
            foreach (var mandatory in new[] { true, false })
            {
                INavigationParameters completed = null;
                var viewModel = new LogTaskAddFileViewModel(_navigation, NullObject.Of<INavigationStore>(), NullObject.Of<IApiService>(), _ui, _ui, new QuietTelemetry(), _dialogs);

                // The keys LogTaskBaseViewModel sends.
                await viewModel.OnNavigatingToAsync(new NavigationParameters
                {
                    { "onCompleted", new Action<INavigationParameters>(p => completed = p) },
                    { "title", "PaymentAllocation" },
                    { "fileUploadTelemetryEventId", TelemetryEventId.AddFile },
                    { "telemetryEventId", TelemetryEventId.AddFile },
                    { "isFileUploadMandatory", mandatory },
                    { "description", null },
                });

                // The "title" parameter becomes the document's description.
                Assert.Equal("PaymentAllocation", viewModel.Document.Description);
                Assert.Equal(!mandatory, viewModel.ContinueCommand.CanExecute());
                if (mandatory)
                {
                    await viewModel.ContinueCommand.ExecuteAsync();
                    Assert.Null(completed);
                    PickFile(viewModel.Document);
                    Assert.True(viewModel.ContinueCommand.CanExecute());
                }

                await viewModel.ContinueCommand.ExecuteAsync();

                // If the callback never ran, completed?. yields null, and Assert.Same fails
                // because Document is not null.
                Assert.Same(viewModel.Document, completed?["uploadedDocument"]);
                // Only the mandatory pass picked a file, so the optional pass hands back a
                // document with no file.
                Assert.Equal(mandatory ? "proof.pdf" : null, viewModel.Document.FileValue.Value.SingleFile?.FileName);
            }
        }
    }
}
