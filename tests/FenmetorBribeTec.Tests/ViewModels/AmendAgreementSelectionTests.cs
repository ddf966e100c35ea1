/*
 * Tests the amend-agreement navigation item descriptors and SelectAgreementViewModel against
 * navigation, dialog and API fakes. Every descriptor in Entries must send the user to the customer
 * picker first, passing along the selected item and SelectAgreementViewModel as the next target. A
 * blocked account must stop the navigation and show one message instead. The constructor sets a
 * centre context and serves a fixed booking list through the fake API; the tests then add the
 * customer context they need before building a descriptor or view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.NavigationMenuItemDescriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.ViewModels
{
    /// <summary>The branches of choosing an amend action that the job test does not take.</summary>
    [Collection("Forms")]
    public class AmendAgreementSelectionTests
    {
        /// <summary>
        /// The action's name is used twice: as a booking id and, through Booking, as the name of
        /// the OptionDto property set to true. So each enum name must also be a bool property of
        /// OptionDto; for example, AmendAgreementAction.ChangeProduct sets OptionDto.ChangeProduct.
        /// </summary>
        private static readonly (Type Descriptor, AmendAgreementAction Action)[] Entries =
        {
            (typeof(AmendUpcomingRenewalPriceNavigationItemDescriptor), AmendAgreementAction.AmendUpcomingRenewalPrice),
            (typeof(AmendUpcomingRenewalNavigationItemDescriptor), AmendAgreementAction.AmendUpcomingRenewal),
            (typeof(AmendRecentRenewalNavigationItemDescriptor), AmendAgreementAction.AmendRecentRenewal),
            (typeof(RenewRecentTerminationNavigationItemDescriptor), AmendAgreementAction.RenewRecentTermination),
            (typeof(MoveWithinThisCenterNavigationItemDescriptor), AmendAgreementAction.MoveWithinThisCentre),
            (typeof(MoveToAnotherCenterNavigationItemDescriptor), AmendAgreementAction.MoveToAnotherCentre),
            (typeof(ChangeProductNavigationItemDescriptor), AmendAgreementAction.ChangeProduct),
            (typeof(UpgradeDowngradeProductNavigationItemDescriptor), AmendAgreementAction.UpgradeDowngradeProduct),
            (typeof(RequestToEarlyTerminateNavigationItemDescriptor), AmendAgreementAction.RequestToEarlyTerminate),
            (typeof(RequestFullCancelationNavigationItemDescriptor), AmendAgreementAction.RequestFullCancellation),
        };

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so these fakes and their
        /// recorded navigations and messages start empty in every test.
        /// </summary>
        private readonly NavigationServiceFake _navigation = new NavigationServiceFake();
        private readonly DialogServiceFake _dialogs = new DialogServiceFake();
        private readonly RecordingUi _ui = new RecordingUi();
        private readonly IApiService _manager;

        public AmendAgreementSelectionTests()
        {
            FormsPlatform.Init();
            _navigation.Contexts[ContextType.Centre] = new Location { Id = "1001" };

            // One agreement per action, one offering two actions (the earliest) and one offering none.
            var bookings = Entries.Select((entry, i) => Booking(entry.Action.ToString(), i + 2, entry.Action))
                .Append(Booking("two", 1, AmendAgreementAction.ChangeProduct, AmendAgreementAction.MoveToAnotherCentre))
                .Append(Booking("none", 1))
                .ToList();
            // Maps API method names to canned completed tasks. The search lambda ignores its
            // arguments, so every search returns all twelve bookings.
            _manager = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                ["SearchCustomerBookings"] = _ => Task.FromResult<IEnumerable<BookingDto>>(bookings),
                ["GetOrderActivities"] = _ => Task.FromResult(Enumerable.Empty<OrderActivityDto>()),
                ["GetAmendAgreementBusinessRules"] = _ => Task.FromResult(new BreTemplateDto()),
            }).Service;
        }

        /// <summary>
        /// Uses reflection to set each named OptionDto property to true. GetProperty returns null
        /// for a name with no matching property, and the SetValue call then throws. For example,
        /// Booking("two", 1, ChangeProduct, MoveToAnotherCentre) gives Options with exactly those
        /// two flags set.
        /// </summary>
        private static BookingDto Booking(string id, int day, params AmendAgreementAction[] actions)
        {
            var options = new OptionDto();
            foreach (var action in actions)
            {
                typeof(OptionDto).GetProperty(action.ToString()).SetValue(options, true);
            }

            return new BookingDto { Id = id, StartDate = new DateTime(2026, 1, day), Options = options };
        }

        /// <summary>
        /// Calls the descriptor's constructor by reflection with these four arguments in this
        /// order. A descriptor type without a matching constructor makes Activator throw
        /// MissingMethodException.
        /// </summary>
        private INavigationItemDescriptor Descriptor(Type type) =>
            (INavigationItemDescriptor)Activator.CreateInstance(type, _navigation, _manager, _ui, _dialogs);

        private SelectAgreementViewModel NewSelectAgreement() =>
            new SelectAgreementViewModel(_navigation, NullObject.Of<INavigationStore>(), _manager, _ui, _ui, _dialogs, NullObject.Of<IBreMetadataFactory>(), new QuietTelemetry());

        [Fact]
        public async Task ContinueIsOffUntilAnAgreementIsChosen()
        {
            _navigation.Contexts[ContextType.Customer] = new AccountContext(new Account { Id = "A1" }, new Contact { Id = "C1" });
            var changeProduct = NewSelectAgreement();
            await changeProduct.OnNavigatingToAsync(new NavigationParameters
            {
                { "navigationItem", new NavigationItem { NavigationId = ChangeProductNavigationItemDescriptor.NavigationId } },
            });
            // No agreement has been selected yet, so Continue must be disabled even though the
            // fake search returns bookings.
            Assert.False(changeProduct.ContinueCommand.CanExecute());
        }

        [Fact]
        public async Task AmendEntriesOpenTheCustomerPickerFirstAndStopForABlockedCompany()
        {
            // The action half of each tuple is discarded. Descriptor(type) is called twice: the
            // first instance only supplies the Id, and a second, fresh instance does the
            // navigation.
            foreach (var (type, _) in Entries)
            {
                var item = new NavigationItem { NavigationId = Descriptor(type).Id };
                await Descriptor(type).NavigateOnItemSelected(item);

                // The last recorded navigation is the one this descriptor has just made; it holds
                // the target view model type and the parameters.
                var (page, parameters) = _navigation.Navigations.Last();
                Assert.Equal(typeof(CustomerPickerViewModel), page);
                Assert.Same(item, parameters["navigationItem"]);
                Assert.Equal(nameof(SelectAgreementViewModel), parameters["navigationParameter"]);
            }

            // Clearing the list lets the Empty assertion below check only the blocked case.
            _navigation.Navigations.Clear();
            // The customer context now holds a blocked account, and the descriptor must refuse to
            // navigate for it.
            _navigation.Contexts[ContextType.Customer] = new AccountContext(new Account { Id = "A1", IsBlocked = true }, new Contact());
            await Descriptor(typeof(ChangeProductNavigationItemDescriptor)).NavigateOnItemSelected(new NavigationItem());

            Assert.Empty(_navigation.Navigations);
            // Single fails unless exactly one message was shown. Its title and text arrive as raw
            // keys because RecordingUi translates each key to itself.
            Assert.Equal(("AccountBlockedTitle", "AccountBlocked"), _dialogs.Messages.Single());
        }
    }
}
