using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>What a user does on the billing pages: taps a command, answers the dialog on top, picks a service or a booking.</summary>
    internal static class BillingSteps
    {
        public const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        public static bool CanTap(this SignedInApp app, object command) => app.Host.Invoke(() => ((ICommand)command).CanExecute(null));

        /// <summary>Taps the command once it is enabled.</summary>
        public static void Tap(this SignedInApp app, object command)
        {
            if (!app.Until(() => ((ICommand)command).CanExecute(null)))
            {
                throw new TimeoutException("The command stays disabled\n" + string.Join("\n", app.Host.Lines));
            }

            app.Host.Invoke(() => ((ICommand)command).Execute(null));
        }

        public static bool Alerted(this SignedInApp app, string line) => app.Until(() => app.Host.Lines.Contains("alert: " + line));

        /// <summary>In the category's list on top: taps the item titled.</summary>
        public static T Reopen<T>(this SignedInApp app, string title) where T : class
        {
            var category = app.WaitFor<CategoryViewModel>();
            app.Host.Invoke(() => category.SelectedItem = category.Items.Single(item => item.Title == title));
            return app.WaitFor<T>();
        }

        /// <summary>On the service list: taps the service and Continue.</summary>
        public static void PickService(this SignedInApp app, SelectBillingItemViewModel services, string title)
        {
            app.Until(() => !services.IsBusy && services.FilteredServices?.Any() == true);
            app.Host.Invoke(() => services.ItemSelectedCommand.Execute(services.FilteredServices.SelectMany(category => category).Single(item => item.Title == title)));
            app.Tap(services.ContinueCommand);
        }

        /// <summary>On the company's bookings: taps the booking and Continue.</summary>
        public static void PickBooking(this SignedInApp app, string name)
        {
            var bookings = app.WaitFor<CustomerBookingsViewModel>();
            app.Host.Invoke(() => bookings.ItemSelectedCommand.Execute(bookings.CustomerBookings.Single(booking => booking.Name == name)));
            app.Tap(bookings.ContinueCommand);
        }

        /// <summary>Types into a form field and waits for the form to settle (totals are priced after a pause).</summary>
        public static void Type<T>(this SignedInApp app, BusinessRuleField<T> field, T value)
        {
            app.Host.Invoke(() => field.Value = value);
            app.Host.Pump(TimeSpan.FromMilliseconds(800));
            app.Host.Pump(() => app.Host.MainThread.IdleFor >= TimeSpan.FromMilliseconds(250), SignedInApp.Wait);
        }

        /// <summary>A copy of the stored rows of the set that match.</summary>
        public static JsonObject[] Stored(this SignedInApp app, string set, Func<JsonObject, bool> match)
        {
            lock (app.Backend.Store.Gate)
            {
                return app.Backend.Store.Set(set).Where(match).Select(row => row.Clone()).ToArray();
            }
        }

        public static int Count(this SignedInApp app, string method, string path) =>
            app.Backend.Journal().Count(entry => entry.Method == method && entry.Path == path && entry.Status == 200);
    }
}
