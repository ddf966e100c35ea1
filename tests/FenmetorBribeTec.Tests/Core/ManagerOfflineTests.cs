/*
 * Runs the manager with the network off against a real local SQLite service and a fake remote one.
 * Reads answer empty or null, and a time-off booking is marked pending, stamped with the employee,
 * and queued for later sync. The test also checks that the remote service got only the calls
 * needed to set it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Core
{
    public class ManagerOfflineTests
    {
        [Fact]
        public async Task OfflineReadsAnswerEmptyOrNullAndATimeOffBookingIsQueuedLocally()
        {
            var files = new TestFiles();
            // Points the Xamarin.Essentials data folder, where settings are kept, at the test's
            // own folder; the variable is set for the whole process.
            Environment.SetEnvironmentVariable("XAMARIN_ESSENTIALS_DATA", files.Folder);
            var settings = new SettingsService();
            var repository = new SqliteRepository("User", files);
            var local = new LocalApiService(repository, null, settings, new DbMigrationsService(repository, new AppVersionHelper()));
            // The fake answers only these two members and records each call made on it.
            var (remote, remoteCalls) = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                { "get_ApiType", _ => "RemoteApiStore" },
                { "set_User", _ => null }
            });
            var ui = new RecordingUi();
            var manager = new Manager(new[] { local, remote }, settings, null, ui, null, null, new FormatSourceFactory(), null, null,
                new DaysScheduleService(), new ConfigurationBuilder().Build(), ui, null);
            // Set before any call, so every call below takes the offline path.
            manager.NetworkAvailable = false;
            manager.User = new UserInfo { EmployeeId = "E7" };

            var inventories = await manager.GetCentreInventories("101", DateTime.Today, DateTime.Today.AddDays(1));
            var parking = await manager.GetParkingInventory("101", DateTime.Today, DateTime.Today.AddDays(1), 10);
            var request = new AbsenceRequest
            {
                Reason = new AbsenceReason { Name = "Annual leave", ReasonCode = "AL" },
                StartDate = new DateTime(2026, 7, 1),
                EndDate = new DateTime(2026, 7, 2)
            };
            var booked = await manager.RegisterEmployeeTimeOff(request);
            // Single also checks that exactly one unsynced entry was queued.
            var queued = (await local.GetLocalNotSyncedData()).Single();

            Assert.Empty(inventories);
            Assert.Null(parking);
            Assert.Same(request, booked);
            Assert.Equal("PENDING", booked.Status);
            Assert.Equal("E7", booked.EmployeeNumber);
            // The pending Id is what links the booking to its queued sync entry.
            Assert.StartsWith("PENDING", booked.Id);
            Assert.Equal(booked.Id, queued.BookTimeOffSync);
            Assert.Equal(new[] { "BookTimeOff_OfflineMessage" }, ui.Toasts);
            // Offline, the remote service is only asked its type and given the user; no data call
            // reaches it.
            Assert.Equal(new[] { "get_ApiType", "set_User" }, remoteCalls.Calls.Keys.OrderBy(name => name));
        }
    }
}
