// Stand-in for the app's backend and sign-in service: staff routes. Attendance (time off,
// entitlements, daily statuses, positions), InternalUsers, Users, Configuration (access modules,
// related countries, telemetry events, version check), Groups and Admin (WorldKey PIN).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private static void People(Table t)
        {
            // ---- Attendance ----
            t.Get("Attendance", "absences/me", r => R.List(r, Absences(r, new[] { r.Me.Str("id") })));
            t.Get("Attendance", "absences/me/team", r => R.List(r, Absences(r, Team(r, r.Me).Select(u => u.Str("id")))));
            t.Post("Attendance", "absences", RegisterAbsence);
            t.Get("Attendance", "daily-status/me", r => R.List(r, DayStatuses(r, new[] { r.Me.Str("id") })));
            t.Get("Attendance", "daily-status/me/team", r =>
            {
                var manager = r.Q("internalManagerUserId");
                return R.List(r, DayStatuses(r, Team(r, r.Me).Select(u => u.Str("id")))
                    .Where(s => manager == null || Same(s.Str("internalManagerUserId"), manager) || Same(s.Str("internalUserId"), manager)
                                || Same(s.Str("internalManagerUserId"), r.Me.Str("id"))));
            });
            t.Post("Attendance", "daily-status/me", RegisterDayStatus);
            t.Put("Attendance", "daily-status/me", UpdateDayStatus);
            t.Get("Attendance", "absencesentitlement/me", r =>
            {
                var year = (r.QDate("searchDate") ?? DateTime.Today).Year;
                int before = R.ParseInt(r.Q("previousRangesAmount")) ?? 0, after = R.ParseInt(r.Q("futureRangesAmount")) ?? 0;
                return R.List(r, Entitlements(r, r.Me.Str("id")).Where(e => e.Int("absenceEntitlementYear") >= year - before && e.Int("absenceEntitlementYear") <= year + after));
            });
            t.Get("Attendance", "absencesentitlement", r => R.List(r, Entitlements(r, r.Q("internalUserId") ?? throw R.Bad("query.internalUserId is required"))));
            t.Post("Attendance", "daily-status/coordinates/me", r =>
            {
                var p = r.BodyObj.Clone();
                R.Require(p, "Latitude", "Longitude");
                if (Math.Abs(p.Dec("Latitude")) > 90 || Math.Abs(p.Dec("Longitude")) > 180) throw R.Bad("Latitude or Longitude out of range");
                if (p.Has("internalUserId") && !Same(p.Str("internalUserId"), r.Me.Str("id"))) throw R.Bad("A position is recorded for the signed-in user only");
                p.Set("id", "POS-" + r.S.NextNumber()).Set("internalUserId", r.Me.Str("id"));
                if (!p.Has("seenTime") || p.Date("seenTime") == DateTime.MinValue) p.Set("seenTime", Now());
                return R.Ok(Save(r, "positions", p));
            });

            // ---- InternalUsers and Users ----
            t.Get("InternalUsers", "internalUsers", r => R.List(r, r.S.Set("internalUsers").Where(u =>
                Is(r.Q("upn"), u.Str("upn")) && (r.Q("email") == null || IsEmail(r.Q("email"), u.Str("email.email")) || IsEmail(r.Q("email"), u.Str("upn"))) && Is(r.Q("id"), u.Str("id")))));
            t.Get("InternalUsers", "internalUsers/{id}", r => R.OkOr404(User(r, r["id"])));
            t.Get("InternalUsers", "internalUsers/{id}/team", r => R.List(r, Team(r, Found(User(r, r["id"])))));
            t.Get("Users", "users/email", r =>
            {
                var user = r.S.Set("internalUsers").FirstOrDefault(u => Same(u.Str("upn"), r.Raw("email")) || Same(u.Str("email.email"), r.Raw("email")));
                if (user == null) return R.NotFound();
                return R.Ok(new JsonObject
                {
                    ["EmployeeId"] = user.Str("id"), ["Email"] = user.Str("upn"), ["Name"] = FullName(user), ["FirstName"] = user.Str("firstName"), ["LastName"] = user.Str("lastName"),
                    ["PhoneNumber"] = user.Str("phone.number"), ["IsActive"] = user.Bool("isActive"), ["ManagerId"] = user.Str("managerId"), ["HomeCenterId"] = user.Str("homeLocationNumber"),
                    ["CountryId"] = user.Str("address.countryISOCode"), ["HrJobDescription"] = user.Str("hrJobDescription"), ["ServiceRole"] = user.Str("serviceRole"), ["JobTitle"] = user.Str("jobTitle"),
                    ["HasFullAccess"] = user.Bool("hasFullAccess"), ["LocationNumbers"] = user.Get("locationNumbers")?.DeepClone() ?? new JsonArray(),
                    ["UserHomeLocationNumber"] = user.Int("homeLocationNumber"), ["UserDefaultLocationNumber"] = user.Int("defaultLocationNumber")
                });
            });

            // ---- Configuration ----
            t.Get("Configuration", "users/{userId}/accessModules", r =>
            {
                var user = User(r, r["userId"]);
                var granted = user?.Strs("moduleIds") ?? new List<string>();
                return R.List(r, r.S.Set("accessModules").Where(m => granted.Contains("*") || granted.Contains(m.Str("Id")))
                    .Select(m => new JsonObject { ["Id"] = m.Str("Id"), ["Name"] = m.Str("Name"), ["UserId"] = r["userId"] }));
            });
            t.Get("Configuration", "relatedcountries", r => R.List(r, r.S.Set("relatedCountries")));
            t.Get("Configuration", "analyticCustomEvents", r => R.List(r, r.S.Set("analyticCustomEvents")
                .Where(e => (!e.Has("internalUserId") || Is(r.Q("internalUserId"), e.Str("internalUserId"))) && (!e.Has("locationNumber") || Is(r.Q("locationNumber"), e.Str("locationNumber"))))
                .Select(e => new JsonObject { ["name"] = e.Str("name") })));
            t.Get("Configuration", "version", VersionCheck, Access.SubscriptionKey);

            // ---- Groups and Admin ----
            t.Get("Groups", "internalGroups/users/{userId}", r => R.List(r, r.S.Set("userGroups").Where(g => g.Strs("members").Contains(r["userId"], StringComparer.OrdinalIgnoreCase))
                .Select(g => new JsonObject { ["groupId"] = g.Str("groupId"), ["groupName"] = g.Str("groupName") })));
            t.Get("Admin", "WorldKeyPin", r => R.OkOr404(r.S.Set("worldKeyPins").LastOrDefault(p =>
                Same(p.Str("email"), r.Raw("email")) && Same(p.Str("locationNumber"), r.Raw("locationNumber")) && !p.Bool("isDeleted"))));
            t.Post("Admin", "WorldKeyPin", NewWorldKeyPin);
        }

        // ---- Attendance ----

        private static readonly string[] ClosedAbsenceStatuses = { "3", "4" };

        /// <summary>An e-mail filter: "text*" is a search for the addresses that start with text, else the address itself.</summary>
        private static bool IsEmail(string filter, string email) =>
            filter.EndsWith("*") ? (email ?? "").StartsWith(filter.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) : Same(filter, email);

        private static IEnumerable<JsonObject> Absences(Req r, IEnumerable<string> userIds)
        {
            var users = userIds.ToList();
            DateTime? from = r.QDate("absenceStartDate"), to = r.QDate("absenceEndDate"), day = r.QDate("absenceCurrentDate");
            return r.S.Set("absences")
                .Where(a => users.Contains(a.Str("internalUserId"), StringComparer.OrdinalIgnoreCase))
                .Where(a => Overlaps(a.Date("absenceStartDate"), a.Date("absenceEndDate"), from, to))
                .Where(a => day == null || Overlaps(a.Date("absenceStartDate")?.Date, a.Date("absenceEndDate")?.Date, day.Value.Date, day.Value.Date))
                .OrderByDescending(a => a.Date("absenceStartDate"));
        }

        private static IResult RegisterAbsence(Req r)
        {
            var a = r.BodyObj.Clone();
            R.Require(a, "internalUserId", "absenceTypeId", "absenceReasonId", "absenceStartDate", "absenceEndDate");
            var user = Must(User(r, a.Str("internalUserId")), "internalUserId");
            if (!user.Bool("isActive")) throw R.Bad("The employee is not active");
            if (!Same(user.Str("id"), r.Me.Str("id")) && !Same(user.Str("managerId"), r.Me.Str("id"))) throw R.Bad("Time off is registered for yourself or your direct reports only");
            if (!KeyRefExists(r, "AbsenceRequestReason", a.Str("absenceReasonId"))) throw R.Bad($"Unknown absenceReasonId {a.Str("absenceReasonId")}");
            DateTime start = a.Date("absenceStartDate").Value, end = a.Date("absenceEndDate").Value;
            if (end < start) throw R.Bad("absenceEndDate is before absenceStartDate");
            var clash = r.S.Set("absences").FirstOrDefault(x => Same(x.Str("internalUserId"), user.Str("id")) && !ClosedAbsenceStatuses.Contains(x.Str("absenceStatusId"))
                                                               && Overlaps(x.Date("absenceStartDate")?.Date, x.Date("absenceEndDate")?.Date, start.Date, end.Date));
            if (clash != null) throw R.Conflict($"The time off overlaps absence {clash.Str("id")}");

            if (a.Dec("totalAbsenceDays") <= 0) a.Set("totalAbsenceDays", WorkingDays(r, user, start, end));
            if (a.Dec("totalAbsenceHours") <= 0) a.Set("totalAbsenceHours", a.Dec("totalAbsenceDays") * 7.5m);
            if (!a.Has("absenceStatusId")) a.Set("absenceStatusId", "2");
            if (!a.Has("absenceSetId")) a.Set("absenceSetId", user.Str("address.countryISOCode"));
            a.Set("id", "AB-" + r.S.NextNumber()).Set("createDate", Now());
            return R.Ok(Save(r, "absences", a));
        }

        /// <summary>Monday to Friday between the dates, less the public holidays of the user's schedule.</summary>
        private static decimal WorkingDays(Req r, JsonObject user, DateTime start, DateTime end)
        {
            var schedule = r.S.Set("entitlements").FirstOrDefault(e => Same(e.Str("internalUserId"), user.Str("id")))?.Str("HolidaySchedule");
            var holidays = r.S.Set("publicHolidays").Where(h => Same(h.Str("publicHolidaySchedule"), schedule)).Select(h => h.Date("Date")?.Date).ToList();
            var days = 0;
            for (var d = start.Date; d <= end.Date; d = d.AddDays(1))
                if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday && !holidays.Contains(d)) days++;
            return days;
        }

        /// <summary>Entitlements with the booked and remaining days computed from the user's time off of that type in the period.</summary>
        private static IEnumerable<JsonObject> Entitlements(Req r, string userId) =>
            r.S.Set("entitlements").Where(e => Same(e.Str("internalUserId"), userId)).Select(e =>
            {
                var copy = e.Clone();
                DateTime? from = e.Date("absenceEntitlementStartDate"), to = e.Date("absenceEntitlementEndDate");
                var booked = r.S.Set("absences").Where(a => Same(a.Str("internalUserId"), userId) && Same(a.Str("absenceTypeId"), e.Str("absenceEntitlementType"))
                                                          && !ClosedAbsenceStatuses.Contains(a.Str("absenceStatusId")) && Overlaps(a.Date("absenceStartDate"), a.Date("absenceStartDate"), from, to?.AddDays(1)))
                                                 .Sum(a => a.Dec("totalAbsenceDays"));
                copy.Set("totalBookedDays", booked).Set("totalRemainingDays", e.Dec("totalEntitlementDays") - booked);
                return copy;
            }).OrderByDescending(e => e.Int("absenceEntitlementYear"));

        private static IEnumerable<JsonObject> DayStatuses(Req r, IEnumerable<string> userIds)
        {
            var users = userIds.ToList();
            DateTime? from = r.QDate("startDate"), to = r.QDate("endDate");
            return r.S.Set("dayStatuses").Where(s => users.Contains(s.Str("internalUserId"), StringComparer.OrdinalIgnoreCase)
                                                     && (from == null || s.Date("StatusDate") >= from.Value.Date) && (to == null || s.Date("StatusDate") <= to))
                                         .OrderByDescending(s => s.Date("createDate"));
        }

        private static IResult RegisterDayStatus(Req r)
        {
            var s = r.BodyObj.Clone();
            R.Require(s, "dayStatusTypeId", "StatusDate");
            if (!KeyRefExists(r, "DayStatusType", s.Str("dayStatusTypeId"))) throw R.Bad($"Unknown dayStatusTypeId {s.Str("dayStatusTypeId")}");
            if (s.Has("internalUserId") && !Same(s.Str("internalUserId"), r.Me.Str("id"))) throw R.Bad("daily-status/me records the signed-in user's status only");
            s.Set("Id", "DS-" + r.S.NextNumber()).Set("internalUserId", r.Me.Str("id")).Set("modifiedBy", FullName(r.Me))
             .Set("createDate", Now()).Set("timeStamp", r.S.NewTimeStamp());
            if (!s.Has("internalManagerUserId")) s.Set("internalManagerUserId", r.Me.Str("managerId"));
            if (!s.Has("confirmationStatusId")) s.Set("confirmationStatusId", "1000");
            return R.Ok(Save(r, "dayStatuses", s));
        }

        private static IResult UpdateDayStatus(Req r)
        {
            var stored = Found(r.S.Find("dayStatuses", r.Raw("id"), "Id"));
            if (!Same(stored.Str("internalUserId"), r.Me.Str("id"))) throw new ApiError(404, null);
            var s = r.BodyObj;
            R.Require(s, "dayStatusTypeId", "timeStamp");
            if (!KeyRefExists(r, "DayStatusType", s.Str("dayStatusTypeId"))) throw R.Bad($"Unknown dayStatusTypeId {s.Str("dayStatusTypeId")}");
            if (s.Str("timeStamp") != stored.Str("timeStamp")) throw R.Conflict("The status was changed since it was read (timeStamp differs)");
            stored.Set("dayStatusTypeId", s.Str("dayStatusTypeId")).Set("timeStamp", r.S.NewTimeStamp()).Set("modifiedBy", FullName(r.Me));
            foreach (var field in new[] { "confirmationStatusId", "StatusDate" }) if (s.Has(field)) stored.Set(field, s.Get(field).DeepClone());
            return R.Ok(stored);
        }

        // ---- Configuration and Admin ----

        /// <summary>Compares the app's version with the data's latest and minimum versions for its platform.</summary>
        private static IResult VersionCheck(Req r)
        {
            var entry = r.S.Set("appVersions").FirstOrDefault(v => Same(v.Str("applicationType"), r.Q("applicationType")));
            var answer = new JsonObject { ["Title"] = null, ["Message"] = null, ["NavigateUrl"] = null, ["BlockUserToLogin"] = false, ["HasNewVersionAvailableOnStore"] = false };
            if (entry == null || !System.Version.TryParse(r.Q("version"), out var running)) return R.Ok(answer);
            static System.Version Full(System.Version v) => new System.Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));
            var latest = System.Version.Parse(entry.Str("latestVersion"));
            var blocked = Full(running) < Full(System.Version.Parse(entry.Str("minimumVersion")));
            if (Full(running) >= Full(latest)) return R.Ok(answer);
            answer["Title"] = entry.Str("title");
            answer["Message"] = (blocked ? entry.Str("blockedMessage") : entry.Str("message"))?.Replace("{latest}", latest.ToString());
            answer["NavigateUrl"] = entry.Str("navigateUrl");
            answer["BlockUserToLogin"] = blocked;
            answer["HasNewVersionAvailableOnStore"] = true;
            return R.Ok(answer);
        }

        private static IResult NewWorldKeyPin(Req r)
        {
            var body = r.BodyObj;
            R.Require(body, "email", "locationNumber");
            var employeeId = body.Str("email").Split('@')[0];
            var user = User(r, employeeId);
            if (user == null || !user.Bool("isActive")) throw R.Bad($"No active employee for {body.Str("email")}");
            Must(Location(r, body.Str("locationNumber")), "locationNumber");
            var previous = r.S.Set("worldKeyPins").Where(p => Same(p.Str("email"), body.Str("email")) && Same(p.Str("locationNumber"), body.Str("locationNumber")) && !p.Bool("isDeleted")).ToList();
            string pin;
            do pin = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(Inv);
            while (r.S.Set("worldKeyPins").Any(p => p.Str("worldKeyPin") == pin));
            foreach (var p in previous) p.Set("isDeleted", true);
            var number = r.S.NextNumber();
            return R.Ok(Save(r, "worldKeyPins", new JsonObject
            {
                ["worldKeyPin"] = pin, ["financialAccountId"] = $"FA-{body.Str("locationNumber")}-{number}", ["contactAllocationId"] = "CA-" + number,
                ["createDate"] = Now(), ["isDeleted"] = false, ["email"] = body.Str("email"), ["locationNumber"] = body.Str("locationNumber")
            }));
        }
    }
}
