/*
 * Tests PreviousInvoicesDetailsViewModel over seven invoice lines served by the fake API, together
 * with a real CreditRequestService that holds the queue of credits. The first test checks which
 * lines are refused (already credited, credit in progress, too old, already queued) and that only
 * one service's lines can be selected at a time. The second test checks that leaving the page with
 * queued credits asks for confirmation, and that the queue is cleared only when the user submits.
 * OpenAsync must run before the Line and Group helpers, because they read the view model's grouped
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.ViewModels
{
    /// <summary>Choosing the invoice lines to credit, and leaving with credits queued.</summary>
    [Collection("Forms")]
    public class CreditLineItemsTests
    {
        private readonly NavigationServiceFake _navigation = new NavigationServiceFake();
        private readonly DialogServiceFake _dialogs = new DialogServiceFake();
        private readonly BilingMetadataService _metadata = new BilingMetadataService();
        private readonly CreditRequestService _credits;
        private readonly PreviousInvoicesDetailsViewModel _viewModel;

        public CreditLineItemsTests()
        {
            FormsPlatform.Init();
            _navigation.Contexts[ContextType.Centre] = new Location { Id = "1001" };
            _navigation.Contexts[ContextType.Customer] = new AccountContext(new Account { Id = "A1" }, new Contact());
            var recent = DateTime.Today.AddMonths(-1);
            var lines = new[]
            {
                new LineItem { Id = 1, ServiceId = 10, Amount = 100, StartDate = recent },
                new LineItem { Id = 2, ServiceId = 10, Amount = 40, StartDate = recent },
                new LineItem { Id = 3, ServiceId = 20, Amount = 70, StartDate = recent },
                new LineItem { Id = 4, ServiceId = 20, Amount = 50, TotalCreditAmount = -50, StartDate = recent },
                new LineItem { Id = 5, ServiceId = 30, Amount = 30, HasCreditInProgress = true, StartDate = recent },
                new LineItem { Id = 6, ServiceId = 30, Amount = 30, StartDate = DateTime.Today.AddYears(-2).AddDays(-1) },
                new LineItem { Id = 7, ServiceId = 40, Amount = 90, StartDate = recent },
            };
            var manager = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                ["GetLineItems"] = _ => Task.FromResult<IEnumerable<LineItem>>(lines),
            }).Service;
            // The same service instance goes to the view model and stays in this field, so the
            // tests can queue and inspect the credits the view model sees.
            _credits = new CreditRequestService(manager);
            var ui = new RecordingUi();
            _viewModel = new PreviousInvoicesDetailsViewModel(_navigation, NullObject.Of<INavigationStore>(), manager, _credits, ui, _dialogs, ui, _metadata, new FormatSourceFactory(), new QuietTelemetry());
        }

        private async Task OpenAsync()
        {
            // The invoice id INV-9 matches the InvoiceId of the credit requests the tests queue.
            // The two navigation calls run in the same order a real navigation would call them.
            var parameters = new NavigationParameters { { "invoice", new Invoice { Id = "INV-9", InvoiceDate = DateTime.Today } } };
            await _viewModel.OnNavigatingToAsync(parameters);
            await _viewModel.OnNavigatedToAsync(parameters);
        }

        /// <summary>
        /// Searches across every group by line id; Single throws if the line is missing or appears
        /// more than once.
        /// </summary>
        private LineItem Line(int id) => _viewModel.GroupedNonRecurringLineItems.SelectMany(g => g).Single(x => x.Id == id);

        private LineItemGroup Group(int serviceId) => _viewModel.GroupedNonRecurringLineItems.Single(g => g.ServiceId == serviceId);

        private string LastMessage => _dialogs.Messages.Last().Message;

        [Fact]
        public async Task LinesThatCannotBeCreditedAreRefusedAndOnlyOneServiceIsCreditedAtATime()
        {
            // Line 7 already sits in a queued credit ("confirm and credit another").
            _credits.AddCreditRequest(new CreditRequest(new LineItem { Id = 7 }) { InvoiceId = "INV-9" });
            await OpenAsync();

            foreach (var (id, message) in new[] { (4, "LineItemAlreadyCreditedMessage"), (5, "CreditInProgressMessage"), (6, "LineItemOlderThanTwoYearsMessage"), (7, "LineItemAlreadyQueuedMessage") })
            {
                _viewModel.SelectLineItemCommand.Execute(Line(id));
                Assert.False(Line(id).IsSelected, id.ToString());
                Assert.Equal(message, LastMessage);
            }

            _viewModel.SelectLineItemGroupCommand.Execute(Group(30));
            Assert.Equal("CreditInProgressMessage", LastMessage);
            Assert.False(_viewModel.CreditCommand.CanExecute());

            _viewModel.SelectLineItemCommand.Execute(Line(1));
            _viewModel.SelectLineItemCommand.Execute(Line(3));
            Assert.False(Line(1).IsSelected);
            Assert.True(Line(3).IsSelected);

            // Choosing group 10 selects both of its lines and the group itself, and clears the
            // service-20 selection.
            _viewModel.SelectLineItemGroupCommand.Execute(Group(10));
            Assert.True(Line(1).IsSelected && Line(2).IsSelected && Group(10).IsSelected);
            Assert.False(Line(3).IsSelected);
            Assert.True(_viewModel.CreditCommand.CanExecute());

            // A service group takes the lines of that service that can still be credited.
            _viewModel.SelectLineItemGroupCommand.Execute(Group(20));
            Assert.True(Line(3).IsSelected && Group(20).IsSelected);
            Assert.False(Line(4).IsSelected || Line(1).IsSelected || Group(10).IsSelected);

            // Deselecting the last selected line of service 20 also clears its group, which leaves
            // nothing to credit.
            _viewModel.SelectLineItemCommand.Execute(Line(3));
            Assert.False(Line(3).IsSelected || Group(20).IsSelected);
            Assert.False(_viewModel.CreditCommand.CanExecute());
        }

        [Fact]
        public async Task LeavingWithQueuedCreditsDropsThemOnlyWhenTheUserConfirms()
        {
            await OpenAsync();
            // With nothing queued, leaving is allowed at once and no dialog is shown.
            Assert.True(await _viewModel.OnNavigatingAway());
            Assert.Empty(_navigation.Dialogs);

            _credits.AddCreditRequest(new CreditRequest(Line(1)) { InvoiceId = "INV-9" });

            // This call is not awaited yet, because its result depends on the confirmation dialog;
            // the test inspects the dialog first.
            var leaving = _viewModel.OnNavigatingAway();
            var dialog = Assert.IsType<ConfirmationDialogWithDescriptionViewModel>(_navigation.Dialogs.Last());
            Assert.Equal("LeavePageAndDiscardChangesMessage", dialog.Description);
            // Closing the dialog without submitting counts as a refusal: the user stays on the
            // page and the queue is kept.
            await _navigation.PopDialog();
            Assert.False(await leaving);
            Assert.NotEmpty(_credits.CreditRequests);

            leaving = _viewModel.OnNavigatingAway();
            dialog = Assert.IsType<ConfirmationDialogWithDescriptionViewModel>(_navigation.Dialogs.Last());
            // Submitting confirms leaving: the call returns true and the queued credits are
            // removed.
            await dialog.SubmitCommand.ExecuteAsync();
            Assert.True(await leaving);
            Assert.Empty(_credits.CreditRequests);
        }
    }
}
