// Stand-in for the app's backend and sign-in service: billing routes. Sales (service sales with
// prices from the centre's catalogue and forward charges for recurring ones), Pricing (item
// price, agreement price, parking price breakdown), InventoryPricing (price lists) and Invoices
// (invoices with computed totals, line items, credits that refuse what is already credited).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private static void Billing(Table t)
        {
            // ---- Sales ----
            t.Get("Sales", "sales", r => R.List(r, r.S.Set("sales").Where(s =>
                    Is(r.Q("bookingLocationNumber"), s.Str("bookingLocationNumber")) && Is(r.Q("accountId"), s.Str("accountId")) && Is(r.Q("bookingId"), s.Str("bookingId"))
                    && Is(r.Q("serviceId"), s.Str("serviceId")) && (r.QBool("isBillingComplete") is not bool complete || s.Bool("isBillingComplete") == complete)
                    && (r.QBool("isRecurring") is not bool recurring || s.Bool("isRecurring") == recurring) && (r.QDate("startDate") is not DateTime from || s.Date("startDate") >= from))
                .OrderBy(s => s.Date("startDate"))));
            t.Get("Sales", "sales/{id}", r => R.OkOr404(r.S.Find("sales", r["id"])));
            t.Post("Sales", "sales", r =>
            {
                var sale = PriceSale(r, r.BodyObj.Clone());
                return R.Job(r, sale.Str("id"), Save(r, "sales", sale));
            });
            t.Post("Sales", "sales/batch", r =>
            {
                if (r.Body is not JsonArray items || items.Count == 0) throw R.Bad("A non-empty array of sales is required");
                var sales = items.Select((item, i) =>
                {
                    try { return PriceSale(r, (item as JsonObject ?? throw R.Bad("Each item must be a sale")).Clone()); }
                    catch (ApiError e) { throw R.Bad($"Sale {i + 1}: {e.Text}"); }
                }).ToList();
                foreach (var sale in sales) Save(r, "sales", sale);
                return R.Job(r, string.Join(",", sales.Select(s => s.Str("id"))), J.Array(sales));
            });
            t.Put("Sales", "sales/{id}", r =>
            {
                var stored = Found(r.S.Find("sales", r["id"]));
                if (!stored.Bool("options.canEdit")) return R.Failed(r, stored.Str("id"), $"Sale {stored.Str("id")} can no longer be changed");
                var body = r.BodyObj;
                if (body.Has("timeStamp") && body.Str("timeStamp") != stored.Str("timeStamp")) return R.Failed(r, stored.Str("id"), "The sale was changed since it was read (timeStamp differs)");
                var sale = PriceSale(r, body.Clone(), stored.Str("id"));
                sale.Set("externalReferenceIds", stored.Get("externalReferenceIds")?.DeepClone());
                Replace(r, "sales", stored, sale);
                return R.Job(r, sale.Str("id"), sale);
            });
            t.Delete("Sales", "sales/{id}", r =>
            {
                var stored = Found(r.S.Find("sales", r["id"]));
                if (!stored.Bool("options.canDelete")) return R.Failed(r, stored.Str("id"), $"Sale {stored.Str("id")} can no longer be deleted");
                r.S.Set("sales").Remove(stored);
                return R.Job(r, stored.Str("id"));
            });

            // ---- Pricing ----
            t.Post("Pricing", "saleitemprice", ItemPrice);
            t.Post("Pricing", "agreementprice", AgreementPrice);
            t.Get("Pricing", "breakdown", PriceBreakdown);
            t.Get("InventoryPricing", "pricelist", r => R.List(r, r.S.Set("priceLists").Where(p => Is(r.Q("countryISOCode"), p.Str("CurrencyISOCode2"))
                && Is(r.Q("productTypeId"), p.Str("ProductTypeId")) && Is(r.Q("inventoryId"), p.Str("InventoryId")))));

            // ---- Invoices ----
            t.Get("Invoices", "invoices", r => R.List(r, r.S.Set("invoices").Where(i => Is(r.Q("locationNumber"), i.Str("LocationNumber")) && Is(r.Q("accountId"), i.Str("AccountId"))
                    && Matches(r.Q("searchText"), new[] { i.Str("Number") }.Concat(i.Objs("LineItems").Select(l => l.Str("Description"))).ToArray()))
                .OrderByDescending(i => i.Date("InvoiceDate")).Select(i => InvoiceView(i))));
            t.Get("Invoices", "invoices/{id}/lineitems", r => R.List(r, InvoiceView(Found(r.S.Find("invoices", r["id"], "Id"))).Objs("LineItems")));
            t.Post("Invoices", "invoices/{id}/credits", Credit);
        }

        /// <summary>Volume discount percentage of a price for a quantity (the best tier reached).</summary>
        private static decimal Discount(JsonObject price, decimal quantity) =>
            price?.Objs("volumeDiscounts").Where(d => quantity >= d.Dec("minimumQuantity")).Select(d => d.Dec("percent")).DefaultIfEmpty(0).Max() ?? 0;

        /// <summary>Checks a sale against the store and fills what the server owns: names, prices, total, forward charges, options.</summary>
        private static JsonObject PriceSale(Req r, JsonObject s, string id = null)
        {
            R.Require(s, "accountId", "serviceId", "bookingLocationNumber", "startDate");
            if (s.Dec("quantity") <= 0) throw R.Bad("quantity must be above zero");
            var account = Must(Account(r, s.Str("accountId")), "accountId");
            if (account.Bool("isBlocked")) throw R.Bad($"Account {account.Str("name")} is blocked");
            var service = Must(r.S.Find("services", s.Str("serviceId")), "serviceId");
            var price = ServicePrice(r, s.Str("bookingLocationNumber"), s.Str("serviceId")) ?? throw R.Bad($"Service {s.Str("serviceId")} is not sold at centre {s.Str("bookingLocationNumber")}");
            if (s.Has("contactId") && !account.Objs("contacts").Any(c => Same(c.Str("contactId"), s.Str("contactId")))) throw R.Bad("The contact is not a contact of the account");
            if (s.Int("bookingId") > 0 && !r.S.Set("bookings").Any(b => Same(b.Ext(InventorySaleRef), s.Str("bookingId")) && Same(b.Str("accountId"), account.Str("id"))))
                throw R.Bad($"Booking {s.Str("bookingId")} is not a booking of the account");
            var quantity = s.Dec("quantity");
            var unit = s.Dec("unitPriceExTax") > 0 ? s.Dec("unitPriceExTax") : J.Round(price.Dec("unitPrice") * (1 - Discount(price, quantity) / 100));
            var category = r.S.Find("serviceCategories", service.Str("categoryId"));
            s.Set("id", id ?? r.S.NextNumber()).Set("serviceName", service.Str("name")).Set("serviceCategoryId", service.Str("categoryId")).Set("serviceCategoryName", category?.Str("name"))
             .Set("serviceVersion", R.ParseInt(price.Str("Version")) ?? 1).Set("priceId", R.ParseInt(service.Str("id")) ?? 0).Set("priceVersion", R.ParseInt(price.Str("Version")) ?? 1)
             .Set("unitPriceExTax", unit).Set("totalPriceExTax", J.Round(unit * quantity)).Set("isRecurring", s.Bool("isRecurring")).Set("timeStamp", r.S.NewTimeStamp())
             .Set("version", 1).Set("isBillingComplete", false).Set("options", new JsonObject { ["canDelete"] = true, ["canEdit"] = true, ["isInventoryFee"] = false });
            if (s.Arr("externalReferenceIds") == null) s.Set("externalReferenceIds", new JsonArray(new JsonObject { ["SystemName"] = "Titan/ServiceSale/ServiceSaleID", ["identifier"] = s.Str("id") }));
            var charges = new JsonArray();
            if (s.Bool("isRecurring"))
            {
                var first = new DateTime(s.Date("startDate").Value.Year, s.Date("startDate").Value.Month, 1);
                for (var m = 0; m < 3; m++)
                {
                    var month = first.AddMonths(m);
                    charges.Add(new JsonObject
                    {
                        ["ForwardChargeId"] = R.ParseInt(r.S.NextNumber()), ["CreateDate"] = Now(), ["SaleStatus"] = "Active", ["TransactionDate"] = J.Iso(month), ["StartDate"] = J.Iso(month),
                        ["EndDate"] = J.Iso(month.AddMonths(1).AddDays(-1)), ["Quantity"] = quantity, ["CurrencyId"] = price.Str("currencyId"), ["UnitAmount"] = unit, ["TotalAmount"] = J.Round(unit * quantity),
                        ["DiscountAmount"] = 0, ["DiscountText"] = null, ["ChargeDescription"] = service.Str("name"), ["BookingId"] = s.Str("bookingId"), ["InvoiceDate"] = J.Iso(month),
                        ["InvoiceTypeId"] = 1, ["ProductTypeId"] = 0, ["SaleItemLink"] = null, ["SaleId"] = s.Str("id"), ["IsRecurring"] = true
                    });
                }
            }

            s.Set("forwardCharges", charges);
            return s;
        }

        /// <summary>A sale the server itself raises (check-out time, exit fees, lounge visits).</summary>
        private static JsonObject NewSale(Req r, JsonObject booking, string serviceId, decimal quantity, decimal unit, DateTime date, string comment,
            JsonObject account = null, JsonObject location = null, JsonObject contact = null)
        {
            account ??= Account(r, booking?.Str("accountId"));
            location ??= Location(r, booking?.Str("locationNumber"));
            contact ??= Contact(r, booking?.Str("ContactId"));
            var service = r.S.Find("services", serviceId);
            var id = r.S.NextNumber();
            return Save(r, "sales", new JsonObject
            {
                ["id"] = id, ["serviceCategoryId"] = service?.Str("categoryId"), ["serviceCategoryName"] = r.S.Find("serviceCategories", service?.Str("categoryId"))?.Str("name"),
                ["serviceId"] = R.ParseInt(serviceId), ["serviceName"] = service?.Str("name"), ["serviceVersion"] = 1, ["startDate"] = J.Iso(date), ["endDate"] = J.Iso(date), ["deliveryTime"] = null,
                ["isRecurring"] = false, ["bookingId"] = R.ParseInt(booking?.Ext(InventorySaleRef)) ?? 0, ["bookingLocationNumber"] = location?.Int("id"), ["accountId"] = account?.Str("id"),
                ["contactId"] = contact?.Str("id"), ["email"] = contact?.Str("email.email"), ["quantity"] = quantity, ["unitPriceExTax"] = unit, ["totalPriceExTax"] = J.Round(unit * quantity),
                ["priceId"] = R.ParseInt(serviceId), ["priceVersion"] = 1, ["comments"] = comment, ["timeStamp"] = r.S.NewTimeStamp(), ["version"] = 1, ["forwardCharges"] = new JsonArray(),
                ["externalReferenceIds"] = new JsonArray(new JsonObject { ["SystemName"] = "Titan/ServiceSale/ServiceSaleID", ["identifier"] = id }),
                ["options"] = new JsonObject { ["canDelete"] = true, ["canEdit"] = true, ["isInventoryFee"] = false }, ["isBillingComplete"] = false
            });
        }

        /// <summary>SaleItemPriceResponse: list or override unit price times quantity, less the volume discount of the list price.</summary>
        private static IResult ItemPrice(Req r)
        {
            var q = r.BodyObj;
            R.Require(q, "bookingLocationNumber", "itemId");
            if (q.Dec("quantity") <= 0) throw R.Bad("quantity must be above zero");
            var price = ServicePrice(r, q.Str("bookingLocationNumber"), q.Str("itemId")) ?? throw R.Bad($"Item {q.Str("itemId")} has no price at centre {q.Str("bookingLocationNumber")}");
            decimal quantity = q.Dec("quantity"), list = price.Dec("unitPrice"), over = q.Dec("overrideUnitPrice");
            var unit = over > 0 ? over : list;
            var subtotal = J.Round(unit * quantity);
            var discount = over > 0 ? 0 : J.Round(subtotal * Discount(price, quantity) / 100);
            return R.Ok(new JsonObject
            {
                ["Key"] = new JsonObject { ["id"] = q.Int("itemId"), ["usageId"] = q.Int("saleId") }, ["quantity"] = quantity, ["overrideUnitPrice"] = over,
                ["subtotalAmount"] = subtotal, ["discountSubtotalAmount"] = discount, ["totalAmount"] = subtotal - discount, ["requiresApproval"] = over > 0 && over < list,
                ["isVariable"] = price.Bool("Options.isVariable")
            });
        }

        /// <summary>
        /// AgreementPriceResponseDto from the inventory's monthly list price: +15% all inclusive, +10%
        /// month to month; the minimum is 90% of it; one tier per commission tier with its discount.
        /// </summary>
        private static IResult AgreementPrice(Req r)
        {
            var q = r.BodyObj;
            R.Require(q, "locationNumber", "inventoryId", "startDate", "endDate");
            var inventory = Must(r.S.Find("inventories", q.Str("inventoryId")), "inventoryId");
            if (!Same(inventory.Str("locationNumber"), q.Str("locationNumber"))) throw R.Bad($"Inventory {inventory.Str("id")} is not at centre {q.Str("locationNumber")}");
            DateTime start = q.Date("startDate").Value, end = q.Date("endDate").Value;
            if (end <= start) throw R.Bad("endDate must be after startDate");
            var list = r.S.Find("priceLists", "PL-" + inventory.Str("id"), "Id");
            var logId = R.ParseInt(r.S.NextNumber()).Value;
            if (list == null || !Same(list.Str("PriceUnitId"), "Month"))
                return R.Ok(new JsonObject { ["PricingLogId"] = logId, ["RenewalPrice"] = 0, ["MinimumPrice"] = 0, ["ErrorMessage"] = $"No monthly price list for inventory {inventory.Str("id")}", ["TermsTierPricing"] = new JsonArray() });
            var price = list.Dec("Value") * (q.Bool("isAllInclusive") ? 1.15m : 1m) * (q.Bool("isMonthToMonth") ? 1.10m : 1m);
            var months = Months(start, end);
            var tiers = r.S.Set("commissionTiers").Where(x => x.Bool("isAllInclusive") == q.Bool("isAllInclusive")).Select(x => new JsonObject
            {
                ["commissionTierId"] = x.Int("commissionTierId"), ["commissionTierName"] = x.Str("commissionTierName"), ["minimumTermInMonths"] = x.Int("minimumTermInMonths"),
                ["maximumTermInMonths"] = x.Int("maximumTermInMonths"), ["renewalPrice"] = J.Round(price * (1 - x.Dec("discountPercent") / 100)), ["pricingLogId"] = logId, ["isAllInclusive"] = x.Bool("isAllInclusive")
            }).ToList();
            var tier = tiers.FirstOrDefault(x => months >= x.Int("minimumTermInMonths") && months <= x.Int("maximumTermInMonths"));
            var renewal = tier?.Dec("renewalPrice") ?? J.Round(price);
            Save(r, "pricingLogs", new JsonObject { ["id"] = logId, ["request"] = q.Clone(), ["renewalPrice"] = renewal, ["createdBy"] = r.Me.Str("id"), ["createDate"] = Now() });
            return R.Ok(new JsonObject { ["PricingLogId"] = logId, ["RenewalPrice"] = renewal, ["MinimumPrice"] = J.Round(renewal * 0.9m), ["ErrorMessage"] = null, ["TermsTierPricing"] = J.Array(tiers) });
        }

        /// <summary>PriceBreakdownDto: the monthly price (query.price or the list's), pro rata for the first month, and the contract total, with the country's VAT.</summary>
        private static IResult PriceBreakdown(Req r)
        {
            var list = Found(r.S.Find("priceLists", r.Raw("Id"), "Id"));
            DateTime start = r.QDate("contractStartDate") ?? throw R.Bad("query.contractStartDate is required"), end = r.QDate("contractEndDate") ?? throw R.Bad("query.contractEndDate is required");
            if (end <= start) throw R.Bad("contractEndDate must be after contractStartDate");
            var location = Location(r, list.Str("LocationNumber"));
            var vat = VatRate(r, location);
            var monthly = decimal.TryParse(r.Q("price"), System.Globalization.NumberStyles.Float, Inv, out var p) && p > 0 ? p : list.Dec("Value");
            var monthEnd = new DateTime(start.Year, start.Month, 1).AddMonths(1).AddDays(-1);
            var firstDays = ((end.Date < monthEnd ? end.Date : monthEnd) - start.Date).Days + 1;
            var proRate = J.Round(monthly * firstDays / DateTime.DaysInMonth(start.Year, start.Month));
            var laterMonths = end.Date > monthEnd ? (int)Math.Ceiling((end.Date - monthEnd).TotalDays / 30.4375) : 0;
            var total = J.Round(proRate + monthly * laterMonths);
            return R.Ok(new JsonObject
            {
                ["priceId"] = list.Str("Id"), ["productVariantId"] = list.Int("ProductVariantId"), ["productTypeId"] = list.Int("ProductTypeId"), ["locationNumber"] = list.Int("LocationNumber"),
                ["currencyId"] = list.Str("CurrencyId"), ["amountExcl"] = monthly, ["taxAmount"] = J.Round(monthly * vat), ["amountIncl"] = J.Round(monthly * (1 + vat)),
                ["proRateStartDate"] = J.Iso(start.Date), ["proRateEndDate"] = J.Iso(monthEnd), ["proRateAmountDueExcl"] = proRate, ["proRateTaxAmount"] = J.Round(proRate * vat),
                ["proRateAmountDueIncl"] = J.Round(proRate * (1 + vat)), ["totalContractAmountDueExcl"] = total, ["totalContractTaxAmount"] = J.Round(total * vat),
                ["totalContractAmountDueIncl"] = J.Round(total * (1 + vat))
            });
        }

        // ---- invoices ----

        /// <summary>An invoice with its totals, credits and outstanding balance computed from its lines (less AmountPaid).</summary>
        private static JsonObject InvoiceView(JsonObject invoice)
        {
            var view = invoice.Clone();
            decimal net = 0, tax = 0, creditedGross = 0;
            foreach (var line in view.Objs("LineItems"))
            {
                decimal quantity = line.Dec("Quantity"), amount = line.Dec("Amount");
                var credits = line.Objs("Credits").ToList();
                decimal creditQuantity = credits.Sum(c => c.Dec("Quantity")), creditAmount = credits.Sum(c => c.Dec("Amount"));
                line.Set("TotalCreditQuantity", creditQuantity).Set("TotalCreditAmount", creditAmount)
                    .Set("CanCredit", creditQuantity < quantity && creditAmount < amount && !line.Bool("HasCreditInProgress"));
                net += amount;
                tax += line.Dec("TaxAmount");
                creditedGross += amount == 0 ? 0 : creditAmount * (1 + line.Dec("TaxAmount") / amount);
            }

            var outstanding = Math.Max(0, J.Round(net + tax - creditedGross - invoice.Dec("AmountPaid")));
            view.Set("TotalExcludingTax", J.Round(net)).Set("TaxTotal", J.Round(tax)).Set("TotalIncludingTax", J.Round(net + tax))
                .Set("OutstandingBalance", outstanding).Set("PaymentStatusId", outstanding == 0 ? 2 : 1);
            return view;
        }

        /// <summary>
        /// Credits the lines each request names, shared in proportion to what is left of each line. A
        /// line already fully credited (or with a credit in progress), or a credit above what is left,
        /// fails the job and changes nothing.
        /// </summary>
        private static IResult Credit(Req r)
        {
            var invoice = Found(r.S.Find("invoices", r["id"], "Id"));
            var requests = r.BodyObj.Objs("Credits").ToList();
            if (requests.Count == 0) throw R.Bad("Credits is empty");
            var plan = new List<(JsonObject Line, decimal Quantity, decimal Amount, JsonObject Request)>();
            foreach (var request in requests)
            {
                R.Require(request, "CreditReasonId");
                Must(r.S.Find("creditReasons", request.Str("CreditReasonId"), "Id"), "CreditReasonId");
                if (request.Dec("Amount") <= 0 || request.Dec("Quantity") <= 0) throw R.Bad("Amount and Quantity must be above zero");
                var lines = request.Strs("InvoiceLineItemIds").Select(id => invoice.Objs("LineItems").FirstOrDefault(l => l.Str("Id") == id) ?? throw R.Bad($"Line item {id} is not on invoice {invoice.Str("Id")}")).ToList();
                if (lines.Count == 0) throw R.Bad("InvoiceLineItemIds is empty");
                var left = lines.Select(l => (Line: l, Quantity: l.Dec("Quantity") - l.Objs("Credits").Sum(c => c.Dec("Quantity")), Amount: l.Dec("Amount") - l.Objs("Credits").Sum(c => c.Dec("Amount")))).ToList();
                var done = left.FirstOrDefault(x => x.Quantity <= 0 || x.Amount <= 0 || x.Line.Bool("HasCreditInProgress") || plan.Any(p => p.Line == x.Line));
                if (done.Line != null) return R.Failed(r, invoice.Str("Id"), $"Line item {done.Line.Str("Id")} ({done.Line.Str("Description")}) is already credited");
                decimal amountLeft = left.Sum(x => x.Amount), quantityLeft = left.Sum(x => x.Quantity);
                if (request.Dec("Amount") > amountLeft || request.Dec("Quantity") > quantityLeft)
                    return R.Failed(r, invoice.Str("Id"), $"The credit ({request.Dec("Quantity")} for {request.Dec("Amount")}) is above what is left to credit ({quantityLeft} for {amountLeft})");
                plan.AddRange(left.Select(x => (x.Line, J.Round(request.Dec("Quantity") * x.Quantity / quantityLeft), J.Round(request.Dec("Amount") * x.Amount / amountLeft), request)));
            }

            var note = $"CN-{invoice.Str("LocationNumber")}-{r.S.NextNumber()}";
            foreach (var (line, quantity, amount, request) in plan)
            {
                var credits = line.Arr("Credits") ?? new JsonArray();
                credits.Add(new JsonObject
                {
                    ["Id"] = R.ParseInt(r.S.NextNumber()), ["LineItemId"] = line.Int("Id"), ["CreditReasonId"] = request.Int("CreditReasonId"), ["Quantity"] = quantity, ["Amount"] = amount,
                    ["RootLineItemId"] = line.Int("Id"), ["Version"] = 1, ["CreateDate"] = Now(), ["CreditedBy"] = r.Me.Str("id"), ["InvoiceNumber"] = note, ["Comment"] = request.Str("Comment")
                });
                line.Set("Credits", credits);
            }

            invoice.Set("TimeStamp", r.S.NewTimeStamp());
            return R.Job(r, note, InvoiceView(invoice));
        }
    }
}
