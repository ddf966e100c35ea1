// Stand-in for the app's backend and sign-in service: booking routes. Bookings (search, notes,
// check-in and check-out moving the sale status, check-out fees, parking, renewal prices,
// terminations with their exit fees), Products (business-lounge visits and prepaid visits) and
// Orders (orders, activities, agreement preview).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private const string Confirmed = "10000", Provisional = "10020", CheckedIn = "10030", CheckedOut = "10040", Cancelled = "10010";
        private const string Active = "12010", CancelScheduled = "12020", Terminated = "12080";
        private const string InventorySaleRef = "Titan/InventorySale/InventorySaleID";
        private const string MoveSale = "3000";

        private static void Bookings(Table t)
        {
            t.Get("Bookings", "bookings", r => R.List(r, SearchBookings(r, r.QList("locationNumbers"), r.QList("productTypeIds"), r.QDate("startDate"), WholeDay(r.QDate("endDate")))));
            t.Post("Bookings", "bookings/extended", r =>
            {
                var q = r.BodyObj;
                var locations = q.Strs("LocationNumbers");
                var types = q.Strs("ProductTypeIds");
                return R.List(r, SearchBookings(r, locations.Count > 0 ? locations : null, types.Count > 0 ? types : null, q.Date("StartDate"), q.Date("EndDate")));
            });
            t.Get("Bookings", "bookings/{id}", r => R.OkOr404(FindBooking(r, r["id"])));
            t.Get("Bookings", "bookings/{id}/invitees", r =>
            {
                var booking = Found(FindBooking(r, r["id"]));
                return R.Ok(r.S.Find("invitees", booking.Str("id"), "bookingId")?.Clone() ?? new JsonObject { ["subject"] = null, ["note"] = null, ["invitees"] = new JsonArray() });
            });
            t.Put("Bookings", "bookings/{id}/notes", r =>
            {
                var booking = Found(FindBooking(r, r["id"]));
                var notes = r.BodyObj;
                if (notes.Has("TimeStamp") && notes.Str("TimeStamp") != booking.Str("timeStamp")) return R.Failed(r, booking.Str("id"), "The booking was changed since it was read (TimeStamp differs)");
                booking.SetExtended("ClientNotes", notes.Str("NoteToClient") ?? "");
                booking.SetExtended("CentreNotes", notes.Str("NoteToLocation") ?? "");
                booking.Set("timeStamp", r.S.NewTimeStamp());
                return R.Job(r, booking.Str("id"), booking);
            });
            t.Put("Bookings", "bookings/{id}/checkin", CheckIn);
            t.Put("Bookings", "bookings/{id}/checkout", CheckOut);
            t.Get("Bookings", "bookings/{id}/checkout-fees", CheckoutFees);
            t.Post("Bookings", "bookings/parking", AddParking);
            t.Put("Bookings", "bookings/renewalprices", r =>
            {
                var prices = r.BodyObj.Objs("bookingRenewalPrices").ToList();
                if (prices.Count == 0) throw R.Bad("bookingRenewalPrices is empty");
                var bookings = prices.Select(p => (Booking: Must(FindBooking(r, p.Str("bookingId")), $"booking {p.Str("bookingId")}"), Amount: p.Dec("amount"))).ToList();
                if (bookings.Any(b => b.Amount <= 0)) throw R.Bad("A renewal price must be above zero");
                foreach (var (booking, amount) in bookings)
                {
                    booking.SetExtended("RenewalPrice", amount.ToString(Inv));
                    booking.Set("timeStamp", r.S.NewTimeStamp());
                }

                return R.Job(r, bookings[0].Booking.Str("id"));
            });
            t.Post("Bookings", "renewalpriceemail", r =>
            {
                var body = r.BodyObj;
                R.Require(body, "bookingId", "recipientEmail");
                var booking = Must(FindBooking(r, body.Str("bookingId")), "bookingId");
                if (!body.Str("recipientEmail").Contains('@')) throw R.Bad("Invalid recipientEmail");
                var facts = BookingFacts(r, booking);
                Save(r, "outbox", new JsonObject
                {
                    ["id"] = "MAIL-" + r.S.NextNumber(), ["to"] = body.Str("recipientEmail"), ["subject"] = $"Renewal price for {booking.Str("inventoryDescription")}", ["bookingId"] = booking.Str("id"),
                    ["sentBy"] = r.Me.Str("id"), ["sentAt"] = Now(),
                    ["body"] = $"The renewal price of {booking.Str("inventoryDescription")} from {facts.Str("renewalStartDate")} is {facts.Str("renewalPrice")} {booking.Str("currencyCode")} a month. {body.Str("comment")}".Trim()
                });
                return R.Job(r, booking.Str("id"));
            });
            t.Post("Bookings", "terminations", PrepareTermination);
            t.Get("Bookings", "terminations/{id}", r => R.OkOr404(r.S.Find("terminations", r["id"])));
            t.Post("Bookings", "terminations/{id}/attachments", r =>
            {
                var termination = Found(r.S.Find("terminations", r["id"]));
                R.Require(r.BodyObj, "Url");
                var urls = termination.Arr("efileUrls") ?? new JsonArray();
                urls.Add(r.BodyObj.Str("Url"));
                var attachments = termination.Arr("attachments") ?? new JsonArray();
                attachments.Add(r.BodyObj.Clone());
                termination.Set("efileUrls", urls).Set("attachments", attachments).Set("timeStamp", r.S.NewTimeStamp());
                return R.Job(r, termination.Str("id"), termination);
            });
            t.Put("Bookings", "terminations/{id}/confirm", ConfirmTermination);

            // ---- Products: business lounge ----
            t.Get("Products", "contact/{contactId}/prepaidvisits", r => R.OkOr404(PrepaidVisits(r, Found(Contact(r, r["contactId"])))));
            t.Get("Products", "contacts/{contactId}/loungefreevisits", r =>
            {
                var visits = PrepaidVisits(r, Found(Contact(r, r["contactId"])));
                var remaining = visits?.Int("remainingEntitlementValue") ?? 0;
                return R.Ok(new JsonObject { ["HasFreeVisit"] = remaining > 0, ["HasFreeGuest"] = remaining > 1 });
            });
            t.Get("Products", "loungevisits", r => R.List(r, r.S.Set("loungeVisits").Where(v => Is(r.Q("locationNumber"), v.Str("locationNumber")) && !v.Has("checkOutDate")).OrderByDescending(v => v.Date("checkInDate"))));
            t.Post("Products", "loungevisits", LoungeCheckIn);
            t.Put("Products", "loungevisits/{id}/checkout", r =>
            {
                var visit = Found(r.S.Find("loungeVisits", r["id"]));
                if (visit.Has("checkOutDate")) return R.Failed(r, visit.Str("id"), $"Visit {visit.Str("id")} was checked out at {visit.Str("checkOutDate")}");
                visit.Set("checkOutDate", Now());
                return R.Job(r, visit.Str("id"), visit);
            });

            // ---- Orders ----
            t.Post("Orders", "orders", r => SaveOrder(r, null));
            t.Get("Orders", "orders/{id}", r => R.OkOr404(r.S.Find("orders", r["id"])));
            t.Put("Orders", "orders/{id}", r => SaveOrder(r, Found(r.S.Find("orders", r["id"]))));
            t.Get("Orders", "orders/{id}/preview", r => Results.Bytes(AgreementPdf(r, Found(r.S.Find("orders", r["id"]))), "application/pdf", $"agreement-{r["id"]}.pdf"));
            t.Get("Orders", "order-activities", r =>
            {
                var ids = r.QList("bookingIds") ?? new List<string>();
                return R.List(r, r.S.Set("orderActivities").Where(a => a.Objs("productInstances").Any(p => ids.Contains(p.Str("previousBookingId")))).OrderByDescending(a => a.Date("createDate")));
            });
        }

        /// <summary>A booking by id, Titan sale id or inventory-sale id.</summary>
        private static JsonObject FindBooking(Req r, string id) =>
            id == null ? null : r.S.Set("bookings").FirstOrDefault(b => Same(b.Str("id"), id) || Same(b.Ext(InventorySaleRef), id) || Same(b.Ext("Titan/Booking/SaleID"), id));

        private static IEnumerable<JsonObject> SearchBookings(Req r, List<string> locations, List<string> types, DateTime? from, DateTime? to)
        {
            var statuses = r.QList("saleStatuses");
            return r.S.Set("bookings").Where(b => In(locations, b.Str("locationNumber")) && In(types, b.Str("productTypeId")) && (In(statuses, b.Str("saleStatus")) || In(statuses, SaleStatusOf(b)))
                                                  && Is(r.Q("accountId"), b.Str("accountId")) && (r.Q("contactId") == null || Same(b.Str("ContactId"), r.Q("contactId")) || Same(b.Str("HostContactId"), r.Q("contactId")))
                                                  && Overlaps(b.Date("startDate"), b.Date("endDate"), from, to))
                .OrderBy(b => b.Date("startDate"));
        }

        /// <summary>An end date at midnight (a day given without its time) takes in the whole of that day.</summary>
        private static DateTime? WholeDay(DateTime? end) => end?.TimeOfDay == TimeSpan.Zero ? end.Value.AddDays(1).AddTicks(-1) : end;

        /// <summary>
        /// The status of the sale a short-stay booking belongs to: Active while the booking is
        /// confirmed, provisional, checked in or checked out (a cancelled one has none); an
        /// agreement's own status otherwise.
        /// </summary>
        private static string SaleStatusOf(JsonObject booking) =>
            booking.Str("saleStatus") is Confirmed or Provisional or CheckedIn or CheckedOut ? Active : booking.Str("saleStatus");

        /// <summary>
        /// Derived booking facts for rule templates and e-mails: occupants, list, renewal and minimum prices, whether it can
        /// be amended, its open order of the kind asked for (a move order for a move, else a renewal order), its times of
        /// day and telephone extensions.
        /// </summary>
        private static JsonObject BookingFacts(Req r, JsonObject booking)
        {
            var facts = booking.Clone();
            var list = r.S.Find("priceLists", "PL-" + booking.Str("inventoryId"), "Id");
            var listPrice = list?.Dec("Value") ?? booking.Dec("price");
            facts.Set("occupants", booking.Extended("NumberOfOccupants")).Set("listPrice", listPrice)
                 .Set("renewalPrice", booking.Extended("RenewalPrice") ?? listPrice.ToString(Inv))
                 .Set("minimumPrice", J.Round(facts.Dec("renewalPrice") * 0.9m))
                 .Set("canAmend", booking.Str("saleStatus") == Active || booking.Str("saleStatus") == "12060")
                 .Set("saleId", booking.Ext("Titan/Booking/SaleID"))
                 .Set("orderId", r.S.Set("orders").LastOrDefault(o => o.Objs("inventoryInstances").Any(i => FindBooking(r, i.Str("previousInventorySaleId")) == booking)
                                                                  && (o.Str("saleTypeId") == MoveSale) == Same(r.Q("Submission"), "MoveWithinThisCentre"))?.Str("id"))
                 .Set("startTime", booking.Date("startDate")?.ToString("HH:mm", Inv)).Set("endTime", booking.Date("endDate")?.ToString("HH:mm", Inv))
                 .Set("checkedInAt", Actual(booking.Date("startDateActual"))?.ToString("HH:mm", Inv))
                 .Set("extensions", string.Join(",", booking.Strs("telephoneExtensions")));
            return facts;
        }

        private static IResult CheckIn(Req r)
        {
            var booking = Found(FindBooking(r, r["id"]));
            var body = r.BodyObj;
            var at = Actual(body.Date("CheckinTime")) ?? Actual(body.Date("CheckInDate")) ?? throw R.Bad("CheckInDate or CheckinTime is required");
            if (body.Int("ActualDelegates") < 0) throw R.Bad("ActualDelegates cannot be negative");
            var status = booking.Str("saleStatus");
            if (status != Confirmed && status != Provisional)
                return R.Failed(r, booking.Str("id"), $"Booking {booking.Str("id")} is {KeyRefDescription(r, "SaleStatus", status) ?? status}; only Confirmed or Provisional bookings can be checked in");
            booking.Set("saleStatus", CheckedIn).Set("startDateActual", J.Iso(at)).Set("timeStamp", r.S.NewTimeStamp());
            if (body.Int("ActualDelegates") > 0) booking.SetExtended("NumberOfOccupants", body.Int("ActualDelegates").ToString(Inv));
            if (body.Str("NoteToClient") is string toClient) booking.SetExtended("ClientNotes", toClient);
            if (body.Str("NoteToLocation") is string toLocation) booking.SetExtended("CentreNotes", toLocation);
            var extensions = booking.Strs("telephoneExtensions").Union(body.Strs("TelephoneExtensions")).ToArray();
            booking.Set("telephoneExtensions", J.Array(extensions));
            return R.Job(r, booking.Str("id"), booking);
        }

        /// <summary>A date the client really set (DateTime.MinValue and null are none).</summary>
        private static DateTime? Actual(DateTime? d) => d == null || d.Value.Year < 2 ? null : d;

        private static IResult CheckOut(Req r)
        {
            var booking = Found(FindBooking(r, r["id"]));
            var body = r.BodyObj;
            if (body.Has("BookingId") && FindBooking(r, body.Str("BookingId")) != booking) throw R.Bad("BookingId differs from the booking in the path");
            var at = Actual(body.Date("CheckOutDate")) ?? throw R.Bad("CheckOutDate is required");
            if (body.Dec("AdditionalFee") < 0) throw R.Bad("AdditionalFee cannot be negative");
            if (booking.Str("saleStatus") != CheckedIn)
                return R.Failed(r, booking.Str("id"), $"Booking {booking.Str("id")} is {KeyRefDescription(r, "SaleStatus", booking.Str("saleStatus"))}; only a Checked In booking can be checked out");
            var removed = body.Strs("TelephoneExtensions");
            booking.Set("saleStatus", CheckedOut).Set("endDateActual", J.Iso(at)).Set("timeStamp", r.S.NewTimeStamp())
                   .Set("telephoneExtensions", J.Array(booking.Strs("telephoneExtensions").Where(x => !removed.Contains(x)).ToArray()));
            if (body.Str("NoteToClient") is string toClient) booking.SetExtended("ClientNotes", toClient);
            if (body.Str("NoteToLocation") is string toLocation) booking.SetExtended("CentreNotes", toLocation);
            if (body.Dec("AdditionalFee") > 0)
            {
                var sale = NewSale(r, booking, "980", 1, body.Dec("AdditionalFee"), at, "Additional time at check-out");
                sale.Set("isBillingComplete", body.Bool("RaiseInvoice"));
            }

            return R.Job(r, booking.Str("id"), booking);
        }

        /// <summary>
        /// Overtime past the booked end, charged per started half hour at the inventory's hourly price
        /// (or the booking's price per booked hour), plus the call charges of each telephone extension.
        /// </summary>
        private static IResult CheckoutFees(Req r)
        {
            var booking = Found(FindBooking(r, r["id"]));
            int hour = R.ParseInt(r.Q("endHour")) ?? throw R.Bad("query.endHour is required"), minute = R.ParseInt(r.Q("endMinute")) ?? 0;
            if (hour < 0 || hour > 23 || minute < 0 || minute > 59) throw R.Bad("endHour/endMinute out of range");
            DateTime start = booking.Date("startDate").Value, end = booking.Date("endDate").Value;
            var list = r.S.Find("priceLists", "PL-" + booking.Str("inventoryId"), "Id");
            var hourly = list != null && Same(list.Str("PriceUnitId"), "Hour") ? list.Dec("Value") : booking.Dec("price") / (decimal)Math.Max(1, (end - start).TotalHours);
            var overtime = (end.Date.AddHours(hour).AddMinutes(minute) - end).TotalMinutes;
            var overtimeFee = overtime > 0 ? (decimal)Math.Ceiling(overtime / 30) * hourly / 2 : 0m;
            var extensions = r.QList("telephoneExtensions") ?? booking.Strs("telephoneExtensions");
            var callCharge = ServicePrice(r, booking.Str("locationNumber"), "202")?.Dec("unitPrice") ?? 0m;
            var phoneFees = extensions.Count * callCharge;
            return R.Ok(new JsonObject
            {
                ["bookingId"] = booking.Int("id"), ["inventoryTotalExcludingTax"] = booking.Dec("price"), ["additionalFeesTotalExcludingTax"] = J.Round(overtimeFee + phoneFees),
                ["telephoneChargeFees"] = J.Round(phoneFees), ["totalExcludingTax"] = J.Round(booking.Dec("price") + overtimeFee + phoneFees)
            });
        }

        /// <summary>A parking booking on a free parking bay; the price is the bay's monthly price for each started month.</summary>
        private static IResult AddParking(Req r)
        {
            var b = r.BodyObj.Clone();
            R.Require(b, "accountId", "locationNumber", "inventoryId", "startDate", "endDate");
            var account = Must(Account(r, b.Str("accountId")), "accountId");
            if (account.Bool("isBlocked")) throw R.Bad($"Account {account.Str("name")} is blocked");
            var bay = Must(r.S.Find("inventories", b.Str("inventoryId")), "inventoryId");
            if (!Same(bay.Str("locationNumber"), b.Str("locationNumber")) || !bay.Objs("inventoryConfigurations").Any(c => c.Int("productTypeId") == 7000))
                throw R.Bad($"Inventory {bay.Str("id")} is not a parking bay of centre {b.Str("locationNumber")}");
            DateTime start = b.Date("startDate").Value, end = b.Date("endDate").Value;
            if (end <= start) throw R.Bad("endDate must be after startDate");
            var clash = r.S.Set("bookings").FirstOrDefault(x => Same(x.Str("inventoryId"), bay.Str("id")) && x.Str("saleStatus") != Cancelled && x.Str("saleStatus") != Terminated
                                                              && Overlaps(x.Date("startDate"), x.Date("endDate"), start, end));
            if (clash != null) return R.Failed(r, null, $"Parking bay {bay.Str("inventoryDescription")} is booked by {clash.Str("id")} in that period");
            var monthly = r.S.Find("priceLists", "PL-" + bay.Str("id"), "Id")?.Dec("Value") ?? throw R.Bad($"No price list for inventory {bay.Str("id")}");
            var contact = Contact(r, b.Str("ContactId")) ?? Contact(r, account.Objs("contacts").FirstOrDefault()?.Str("contactId"));
            var id = r.S.NextNumber();
            var location = Location(r, b.Str("locationNumber"));
            b.Set("id", id).Set("timeStamp", r.S.NewTimeStamp()).Set("saleStatus", start <= DateTime.Now ? Active : Confirmed).Set("productTypeId", 7000)
             .Set("inventoryDescription", bay.Str("inventoryDescription")).Set("ProductName", "Parking").Set("price", monthly * Months(start, end))
             .Set("currencyCode", location.Str("currencyId")).Set("CurrencySimbol", CurrencySymbol(r, location.Str("currencyId"))).Set("CompanyName", account.Str("name"))
             .Set("ContactId", contact?.Str("id")).Set("HostContactId", contact?.Str("id")).Set("ContactName", FullName(contact))
             .Set("startDateActual", "0001-01-01T00:00:00").Set("endDateActual", "0001-01-01T00:00:00").Set("telephoneExtensions", new JsonArray())
             .Set("externalReferenceIds", new JsonArray(
                 new JsonObject { ["SystemName"] = CompanyRef, ["identifier"] = account.Ext(CompanyRef) },
                 new JsonObject { ["SystemName"] = ContactRef, ["identifier"] = contact?.Ext(ContactRef) },
                 new JsonObject { ["SystemName"] = "Titan/Booking/SaleID", ["identifier"] = "S-" + id },
                 new JsonObject { ["SystemName"] = InventorySaleRef, ["identifier"] = r.S.NextNumber() }));
            if (b.Arr("extendedData") == null) b.Set("extendedData", new JsonArray(new JsonObject { ["Key"] = "NumberOfOccupants", ["Value"] = "1" }));
            if (b.Get("options") is not JsonObject) b.Set("options", new JsonObject { ["IsTerminable"] = true, ["RequestToEarlyTerminate"] = true });
            return R.Job(r, id, Save(r, "bookings", b));
        }

        // ---- terminations ----

        /// <summary>
        /// Exit fees: a short-notice fee (waivable) for each month the notice falls short of the
        /// product's notice period, and an early-termination fee (half the monthly price for each month
        /// left) when the agreement would end before its end date; a full cancellation (reason
        /// category 16) costs one month instead, waivable.
        /// </summary>
        private static IResult PrepareTermination(Req r)
        {
            var t = r.BodyObj.Clone();
            R.Require(t, "bookingId", "terminationReasonId", "terminationDate");
            var booking = Must(FindBooking(r, t.Str("bookingId")), "bookingId");
            var reason = Must(r.S.Find("terminationReasons", t.Str("terminationReasonId")), "terminationReasonId");
            var status = booking.Str("saleStatus");
            if (status == CancelScheduled || status == Terminated || status == Cancelled)
                return R.Failed(r, booking.Str("id"), $"Booking {booking.Str("id")} is already {KeyRefDescription(r, "SaleStatus", status)}");
            if (!booking.Bool("options.IsTerminable") && !booking.Bool("options.RequestFullCancellation")) return R.Failed(r, booking.Str("id"), $"Booking {booking.Str("id")} cannot be terminated");
            DateTime end = t.Date("terminationDate").Value, notice = Actual(t.Date("noticeDate")) ?? DateTime.Today;
            if (end < DateTime.Today) throw R.Bad("terminationDate is in the past");
            var monthly = r.S.Find("priceLists", "PL-" + booking.Str("inventoryId"), "Id") is JsonObject pl && Same(pl.Str("PriceUnitId"), "Month") ? pl.Dec("Value") : booking.Dec("price");
            var symbol = CurrencySymbol(r, booking.Str("currencyCode"));
            var noticeMonths = booking.Int("productTypeId") == 7000 ? 1 : 3;
            var fees = new JsonArray();
            JsonObject Fee(string name, string description, decimal value, bool canWaive) => new JsonObject
            {
                ["name"] = name, ["description"] = description, ["value"] = J.Round(value), ["originalValue"] = J.Round(value), ["customerCanWaive"] = false, ["canWaive"] = canWaive,
                ["autoWaived"] = false, ["reference"] = booking.Ext("Titan/Booking/SaleID"), ["OfferName"] = null, ["currencySymbol"] = symbol, ["serviceId"] = 990, ["applicableDate"] = J.Iso(end)
            };
            if (reason.Int("categoryId") == 16) fees.Add(Fee("Cancellation fee", "One month's fee for cancelling the agreement", monthly, true));
            else
            {
                var shortfall = notice.AddMonths(noticeMonths) - end;
                if (shortfall.TotalDays > 0) fees.Add(Fee("Short notice fee", $"Notice period of {noticeMonths} month(s) not met", monthly * Months(end, notice.AddMonths(noticeMonths)), true));
                if (booking.Date("endDate") > end) fees.Add(Fee("Early termination fee", "Half the monthly fee for each month left of the agreement", monthly / 2 * Months(end, booking.Date("endDate").Value), false));
            }

            t.Set("id", "TRM-" + r.S.NextNumber()).Set("bookingId", booking.Str("id")).Set("noticeDate", J.Iso(notice)).Set("exitFees", fees).Set("status", "Prepared")
             .Set("createDate", Now()).Set("isDeleted", false).Set("systemCaller", "TeamHub").Set("modifiedBy", r.Me.Str("id")).Set("timeStamp", r.S.NewTimeStamp());
            foreach (var list in new[] { "efileUrls", "externalReferenceIds", "extendedData", "links" }) if (t.Arr(list) == null) t.Set(list, new JsonArray());
            return R.Job(r, t.Str("id"), Save(r, "terminations", t));
        }

        private static IResult ConfirmTermination(Req r)
        {
            var termination = Found(r.S.Find("terminations", r["id"]));
            if (termination.Str("status") == "Confirmed") return R.Failed(r, termination.Str("id"), $"Termination {termination.Str("id")} is already confirmed");
            var selected = r.BodyObj.Objs("SelectedExitFees").ToList();
            var fees = termination.Objs("exitFees").ToList();
            var unknown = selected.FirstOrDefault(s => !fees.Any(f => Same(f.Str("name"), s.Str("name"))));
            if (unknown != null) throw R.Bad($"Unknown exit fee {unknown.Str("name")}");
            var unwaivable = fees.FirstOrDefault(f => !f.Bool("canWaive") && !selected.Any(s => Same(s.Str("name"), f.Str("name"))));
            if (unwaivable != null) return R.Failed(r, termination.Str("id"), $"The {unwaivable.Str("name")} cannot be waived");
            var booking = FindBooking(r, termination.Str("bookingId"));
            var end = termination.Date("terminationDate").Value;
            booking.Set("saleStatus", CancelScheduled).Set("endDate", J.Iso(end)).Set("terminationDate", J.Iso(end)).Set("timeStamp", r.S.NewTimeStamp());
            foreach (var fee in selected)
            {
                var charged = fees.First(f => Same(f.Str("name"), fee.Str("name")));
                NewSale(r, booking, "990", 1, fee.Has("value") ? fee.Dec("value") : charged.Dec("value"), end, charged.Str("name"));
            }

            termination.Set("status", "Confirmed").Set("editDate", Now()).Set("timeStamp", r.S.NewTimeStamp());
            return R.Job(r, termination.Str("id"), termination);
        }

        // ---- business lounge ----

        /// <summary>FreeVisits: the contact's prepaid entitlement less the free visits used while the membership is valid.</summary>
        private static JsonObject PrepaidVisits(Req r, JsonObject contact)
        {
            var entitlement = r.S.Find("prepaidVisits", contact.Str("id"), "contactId");
            if (entitlement == null) return null;
            var membership = r.S.Find("memberships", entitlement.Str("membershipId"));
            DateTime? from = membership?.Date("validFromDate"), to = membership?.Date("expiryDate");
            var valid = membership != null && from <= DateTime.Now && to >= DateTime.Today;
            var used = r.S.Set("loungeVisits").Count(v => Same(v.Str("contactId"), contact.Str("id")) && Same(v.Extended("IsFreeVisit"), "true") && v.Date("checkInDate") >= from);
            var total = valid ? entitlement.Int("totalEntitlementValue") : 0;
            return new JsonObject
            {
                ["id"] = entitlement.Str("id"), ["remainingEntitlementValue"] = Math.Max(0, total - used), ["totalEntitlementValue"] = total, ["usedEntitlementValue"] = used.ToString(Inv),
                ["locationNumber"] = entitlement.Str("locationNumber"), ["usageTypeId"] = entitlement.Str("usageTypeId"), ["links"] = new JsonArray()
            };
        }

        /// <summary>A lounge check-in: a prepaid visit when one is left, else a sale of the lounge visit (or the variable price) per visitor.</summary>
        private static IResult LoungeCheckIn(Req r)
        {
            var body = r.BodyObj;
            R.Require(body, "LocationNumber", "ContactId");
            var location = Must(Location(r, body.Str("LocationNumber")), "LocationNumber");
            var contact = Must(Contact(r, body.Str("ContactId")), "ContactId");
            var account = Account(r, body.Str("AccountId")) ?? r.S.Set("accounts").FirstOrDefault(a => a.Objs("contacts").Any(c => Same(c.Str("contactId"), contact.Str("id"))));
            var visitors = Math.Max(1, body.Int("NumberOfVisitors"));
            if (!contact.Bool("isActive")) return R.Failed(r, null, $"Contact {FullName(contact)} is not active");
            if (account?.Bool("isBlocked") == true) return R.Failed(r, null, $"Account {account.Str("name")} is blocked");
            var open = r.S.Set("loungeVisits").FirstOrDefault(v => Same(v.Str("contactId"), contact.Str("id")) && Same(v.Str("locationNumber"), location.Str("id")) && !v.Has("checkOutDate"));
            if (open != null) return R.Failed(r, open.Str("id"), $"{FullName(contact)} is already checked in (visit {open.Str("id")})");
            var free = !body.Bool("HasVariablePrice") && (PrepaidVisits(r, contact)?.Int("remainingEntitlementValue") ?? 0) > 0;
            var at = Actual(body.Date("CheckinTime")) ?? Actual(body.Date("CheckInDate")) ?? DateTime.Now;
            var visit = Save(r, "loungeVisits", new JsonObject
            {
                ["id"] = "LV-" + r.S.NextNumber(), ["locationNumber"] = location.Int("id"), ["accountId"] = account?.Str("id"), ["contactId"] = contact.Str("id"), ["email"] = contact.Str("email.email"),
                ["checkInDate"] = J.Iso(at), ["checkOutDate"] = null, ["numberOfVisitors"] = visitors, ["hasVariablePrice"] = body.Bool("HasVariablePrice"), ["variablePrice"] = body.Dec("VariablePrice"),
                ["userId"] = R.ParseInt(new string(r.Me.Str("id").Where(char.IsDigit).ToArray())) ?? 0,
                ["extendedData"] = new JsonArray(new JsonObject { ["Key"] = "IsFreeVisit", ["Value"] = free ? "true" : "false" })
            });
            if (!free && account != null)
            {
                var unit = body.Bool("HasVariablePrice") ? body.Dec("VariablePrice") : ServicePrice(r, location.Str("id"), LoungeServiceId)?.Dec("unitPrice") ?? 0m;
                var sale = NewSale(r, null, LoungeServiceId, visitors, unit, at, $"Lounge visit {visit.Str("id")}", account, location, contact);
                visit.SetExtended("SaleId", sale.Str("id"));
            }

            return R.Job(r, visit.Str("id"), visit);
        }

        // ---- orders ----

        private static IResult SaveOrder(Req r, JsonObject stored)
        {
            var o = r.BodyObj.Clone();
            R.Require(o, "accountId", "contactId", "startDate");
            var account = Must(Account(r, o.Str("accountId")), "accountId");
            if (account.Bool("isBlocked")) throw R.Bad($"Account {account.Str("name")} is blocked");
            if (!account.Objs("contacts").Any(c => Same(c.Str("contactId"), o.Str("contactId")))) throw R.Bad("The contact is not a contact of the account");
            if (!o.Objs("products").Any()) throw R.Bad("An order needs at least one product");
            foreach (var i in o.Objs("inventoryInstances")) Must(r.S.Find("inventories", i.Str("inventoryId")), $"inventoryId {i.Str("inventoryId")}");
            if (Actual(o.Date("endDate")) is DateTime end && end <= o.Date("startDate")) throw R.Bad("endDate must be after startDate");
            if (stored != null)
            {
                if (o.Has("id") && !Same(o.Str("id"), stored.Str("id"))) throw R.Bad("The body's id differs from the order in the path");
                if (o.Has("timeStamp") && o.Str("timeStamp") != stored.Str("timeStamp")) return R.Failed(r, stored.Str("id"), "The order was changed since it was read (timeStamp differs)");
                o.Set("id", stored.Str("id")).Set("createDate", stored.Str("createDate"));
                Replace(r, "orders", stored, o);
            }
            else Save(r, "orders", o.Set("id", "ORD-" + r.S.NextNumber()).Set("createDate", Now()));

            o.Set("timeStamp", r.S.NewTimeStamp()).Set("editDate", Now()).Set("modifiedBy", r.Me.Str("id"));
            if (!o.Has("orderStatusId") || o.Int("orderStatusId") == 0) o.Set("orderStatusId", 1);
            if (o.Bool("options.createOrderActivity"))
            {
                var previous = o.Objs("inventoryInstances").Select(i => FindBooking(r, i.Str("previousInventorySaleId")) ?? FindBooking(r, i.Str("inventorySaleId")))
                    .Concat(o.Objs("previousInventoryInstances").Select(p => FindBooking(r, p.Str("inventorySaleId"))))
                    .Where(b => b != null).Select(b => b.Str("id")).Distinct().ToList();
                var sale = KeyRefDescription(r, "SaleType", o.Str("agreementSaleTypeId") ?? o.Str("saleTypeId")) ?? "Order";
                Save(r, "orderActivities", new JsonObject
                {
                    ["id"] = "OA-" + r.S.NextNumber(), ["orderId"] = o.Str("id"), ["createDate"] = Now(),
                    ["displayMessage"] = $"{sale} order {(stored == null ? "created" : "updated")} by {FullName(r.Me)}",
                    ["productInstances"] = new JsonArray(previous.Select(id => (JsonNode)new JsonObject { ["previousBookingId"] = id }).ToArray())
                });
            }

            return R.Job(r, o.Str("id"), o);
        }

        /// <summary>A one-page PDF summing up the order (what the agreement preview shows).</summary>
        private static byte[] AgreementPdf(Req r, JsonObject order)
        {
            var account = Account(r, order.Str("accountId"));
            var lines = new List<string>
            {
                $"Agreement preview - order {order.Str("id")}", $"Company: {account?.Str("name")}", $"Contact: {FullName(Contact(r, order.Str("contactId")))}",
                $"Term: {order.Date("startDate"):yyyy-MM-dd} to {order.Date("endDate"):yyyy-MM-dd} ({order.Str("contractTerm")} months)",
                $"Price: {order.Str("adjustedPrice") ?? order.Str("contractListPrice")} {order.Str("currencyId")} a month"
            };
            lines.AddRange(order.Objs("inventoryInstances").Select(i => $"Inventory: {i.Str("inventoryName")} ({i.Str("numberOfDelegates")} people) at {i.Str("price")}"));
            var text = new StringBuilder("BT /F1 12 Tf 50 780 Td 16 TL");
            foreach (var line in lines) text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {Encoding.ASCII.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
