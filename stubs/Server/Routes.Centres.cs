// Stand-in for the app's backend and sign-in service: centre and reference routes. Sites
// (centres, search, opening hours), Static references, BusinessReferences (fiscal status),
// Business (a centre's catalogue, prices, lounge price), ServiceCatalog, Inventories (inventory
// with its allocations computed from the bookings), Utilities (phone numbers) and
// BusinessRuleEngine (rule templates filled from the store).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private static void Centres(Table t)
        {
            // ---- Sites ----
            t.Get("Sites", "locations", r =>
            {
                string system = r.Q("externalReferenceInfo.systemName"), id = r.Q("externalReferenceInfo.identifier");
                return R.List(r, r.S.Set("locations").Where(l => Matches(r.Q("name"), l.Str("name")) && In(r.QList("countryISOCode"), l.Str("address.countryISOCode"))
                    && (r.QBool("isOpsCentre") is not bool ops || l.Bool("isOpsCentre") == ops) && (system == null || Same(l.Ext(system), id))));
            });
            t.Get("Sites", "locations/search", r => R.List(r, SearchLocations(r, null, r.Q("fullTextSearch"), r.Q("searchFields"), r.QList("countryISOCode"),
                r.QBool("isOpsCentre"), r.QDate("dateClosed"), r.Q("orderBy"), Coordinate(r.Raw("latitude")), Coordinate(r.Raw("longitude")))));
            t.Post("Sites", "locations/search", r =>
            {
                var q = r.BodyObj;
                var ids = q.Strs("ids");
                return R.List(r, SearchLocations(r, ids.Count > 0 ? ids : null, q.Str("fullTextSearch"), q.Str("searchFields"), q.Str("countryISOCode")?.Split(',').ToList(),
                    q.Has("isOpsCentre") ? q.Bool("isOpsCentre") : null, J.Date(q.Str("dateClosed")), q.Str("orderBy"), Coordinate(q.Str("latitude")), Coordinate(q.Str("longitude"))),
                    q.Int("pageSize") > 0 ? q.Int("pageSize") : null, q.Int("page") > 0 ? q.Int("page") : null);
            });
            t.Get("Sites", "locations/{id}", r => R.OkOr404(Location(r, r["id"])));
            t.Get("Sites", "locations/{id}/locationOpeningHours", r => R.List(r, r.S.Set("openingHours").Where(h => Same(h.Str("locationNumber"), Found(Location(r, r["id"])).Str("id")))));
            t.Get("Sites", "locations/{id}/contacts/{contactId}", r =>
            {
                var location = Found(Location(r, r["id"]));
                var contact = Found(Contact(r, r["contactId"]));
                var atCentre = r.S.Set("accounts").Any(a => (Same(a.Str("homeLocationNumber"), location.Str("id")) || a.Strs("locationNumbers").Contains(location.Str("id")))
                                                            && a.Objs("contacts").Any(c => Same(c.Str("contactId"), contact.Str("id"))));
                return atCentre ? R.Ok(contact) : R.NotFound();
            });

            // ---- Static ----
            t.Get("Static", "countries", r => R.List(r, r.S.Set("countries").Where(c => Is(r.Q("currencyId"), c.Str("CurrencyId")))));
            t.Get("Static", "countries/{id}/states", r => R.List(r, r.S.Set("states").Where(s => Same(s.Str("countryISOCode"), r["id"]))));
            t.Get("Static", "absencecode", r => R.List(r, r.S.Set("absenceCodes")
                .Where(a => Is(r.Q("absenceCodeSet"), a.Str("AbsenceRequestSet")) && Is(r.Q("absenceCodeType"), a.Str("AbsenceRequestType")))
                .Select(a =>
                {
                    var copy = a.Clone();
                    var reason = KeyRefs(r, "AbsenceRequestReason").FirstOrDefault(k => Same(k.Str("Id"), a.Str("AbsenceRequestReason")));
                    copy.Set("AbsenceRequestValue", reason?.Clone());
                    return copy;
                })));
            t.Get("Static", "publicholiday", r => R.List(r, r.S.Set("publicHolidays").Where(h => Is(r.Q("publicHolidaySchedule"), h.Str("publicHolidaySchedule"))).OrderBy(h => h.Date("Date"))));
            t.Get("Static", "keyReferenceTypes/{type}", r => R.List(r, KeyRefs(r, r["type"])));
            t.Get("Static", "currencies", r => R.List(r, r.S.Set("currencies")));
            t.Get("Static", "currencies/{id}", r => R.OkOr404(r.S.Find("currencies", r["id"])));
            t.Get("Static", "languages", r => R.List(r, r.S.Set("languages")));
            t.Get("Static", "membershipTypes", r => R.List(r, r.S.Set("membershipTypes")));
            t.Get("Static", "membershipTypes/{id}", r => R.OkOr404(r.S.Find("membershipTypes", r["id"])));
            t.Get("Static", "membershipRegions/{id}", r => R.OkOr404(r.S.Find("membershipRegions", r["id"])));
            t.Get("Static", "corporateVentures/{id}", r => R.OkOr404(r.S.Find("corporateVentures", r["id"])));
            t.Get("Static", "customertypes", r => R.List(r, r.S.Set("customerTypes")));
            t.Get("Static", "creditReasons", r => R.List(r, r.S.Set("creditReasons")));
            t.Get("Static", "opsroles/{id}", r => R.OkOr404(r.S.Find("opsRoles", r["id"])));
            t.Get("Static", "terminationReasons", r =>
            {
                var types = r.QList("productTypeIds");
                bool Flag(JsonObject reason, string name) => r.QBool(name) is not bool wanted || reason.Bool("options." + name) == wanted;
                return R.List(r, r.S.Set("terminationReasons").Where(x => (types == null || x.Strs("productTypeIds").Intersect(types).Any()) && Is(r.Q("categoryId"), x.Str("categoryId"))
                    && Flag(x, "availInPos") && Flag(x, "usedByFullCancelTerm") && Flag(x, "usedByCustomer") && Flag(x, "usedByFlexibleTerm")));
            });

            t.Get("BusinessReferences", "fiscal-status/{countryId}", r => R.OkOr404(r.S.Find("fiscalStatus", r["countryId"], "countryISOCode")));

            // ---- Business and ServiceCatalog ----
            t.Get("Business", "locations/{loc}/categories", r =>
            {
                var categoryIds = PricesAt(r, r["loc"]).Select(p => r.S.Find("services", p.Str("ServiceId"))?.Str("categoryId")).ToList();
                return R.List(r, r.S.Set("serviceCategories").Where(c => categoryIds.Contains(c.Str("id"))));
            });
            t.Get("Business", "locations/{loc}/services", r =>
            {
                var serviceIds = PricesAt(r, r["loc"]).Select(p => p.Str("ServiceId")).ToList();
                return R.List(r, r.S.Set("services").Where(s => serviceIds.Contains(s.Str("id")) && !s.Bool("isDeleted")));
            });
            t.Get("Business", "locations/{loc}/servicePrices", r =>
            {
                var types = r.QList("productTypeIds");
                return R.List(r, PricesAt(r, r["loc"]).Where(p =>
                    (r.QBool("isOneOff") is not bool oneOff || r.S.Find("services", p.Str("ServiceId"))?.Bool("options.isOneOff") == oneOff)
                    && (types == null || p.Objs("ProductConfigurations").Any(c => types.Contains(c.Str("ProductTypeId"))))));
            });
            t.Get("Business", "locations/{loc}/loungeprice", LoungePrice);
            t.Get("ServiceCatalog", "services", r => R.List(r, r.S.Set("services").Where(s => In(r.QList("serviceIds"), s.Str("id")))));

            // ---- Inventories ----
            t.Get("Inventories", "inventory/availability", r => R.List(r, Inventory(r)));
            t.Get("Inventories", "inventory", r => R.List(r, Inventory(r)));

            // ---- Utilities ----
            t.Post("Utilities", "phoneformat", FormatPhoneNumbers);

            // ---- BusinessRuleEngine ----
            t.Get("BusinessRuleEngine", "ruletemplates", RuleTemplates);
        }

        private static double? Coordinate(string s) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

        private static double Distance(JsonObject l, double lat, double lon)
        {
            double Rad(double x) => x * Math.PI / 180;
            double lat2 = (double)l.Dec("latitude"), lon2 = (double)l.Dec("longitude");
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat) / 2), 2) + Math.Cos(Rad(lat)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>The searchable text of a centre per search field name the client sends.</summary>
        private static readonly Dictionary<string, Func<JsonObject, string>> LocationFields = new Dictionary<string, Func<JsonObject, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["LocationName"] = l => l.Str("name"), ["Name"] = l => l.Str("name"), ["LocationNumber"] = l => l.Str("id"),
            ["AddressLine"] = l => l.Str("address.street1"), ["Street1"] = l => l.Str("address.street1"), ["City"] = l => l.Str("address.city"), ["ZIPCode"] = l => l.Str("address.zipCode"),
            ["Address"] = l => $"{l.Str("address.street1")} {l.Str("address.city")} {l.Str("address.zipCode")}", ["Email"] = l => l.Str("Email.Email"),
            ["Manager"] = l => l.Str("manager"), ["TelephoneNumber"] = l => l.Str("telephoneNumber"), ["AnalyticsCode"] = l => l.Ext("Titan/Centre/AnalyticsCode"),
            ["CountryISOCode"] = l => l.Str("address.countryISOCode")
        };

        private static IEnumerable<JsonObject> SearchLocations(Req r, List<string> ids, string text, string fields, List<string> countries, bool? ops, DateTime? closedSince,
            string orderBy, double? lat, double? lon)
        {
            var searchFields = (fields ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Where(LocationFields.ContainsKey).ToList();
            if (searchFields.Count == 0) searchFields = LocationFields.Keys.ToList();
            var found = r.S.Set("locations").Where(l => In(ids, l.Str("id")) && In(countries, l.Str("address.countryISOCode")) && (ops == null || l.Bool("isOpsCentre") == ops)
                && (closedSince == null || l.Date("dateClosed") == null || l.Date("dateClosed") >= closedSince)
                && Matches(text, searchFields.Select(f => LocationFields[f](l)).ToArray()));
            if (lat != null && lon != null && (orderBy == null || Contains(orderBy, "distance"))) return found.OrderBy(l => Distance(l, lat.Value, lon.Value));
            if (Contains(orderBy, "number")) return found.OrderBy(l => l.Str("id"));
            return found.OrderBy(l => l.Str("name"));
        }

        /// <summary>The service prices of a centre (404 for an unknown centre).</summary>
        private static IEnumerable<JsonObject> PricesAt(Req r, string locationNumber)
        {
            Found(Location(r, locationNumber));
            return r.S.Set("servicePrices").Where(p => Same(p.Str("LocationNumber"), locationNumber));
        }

        private static JsonObject ServicePrice(Req r, string locationNumber, string serviceId) =>
            r.S.Set("servicePrices").FirstOrDefault(p => Same(p.Str("LocationNumber"), locationNumber) && Same(p.Str("ServiceId"), serviceId));

        private const string LoungeServiceId = "3759";

        /// <summary>BusinessLoungePrice from the centre's price of the business-lounge visit service.</summary>
        private static IResult LoungePrice(Req r)
        {
            var location = Found(Location(r, r["loc"]));
            var price = ServicePrice(r, location.Str("id"), LoungeServiceId);
            if (price == null) return R.NotFound();
            var service = r.S.Find("services", LoungeServiceId);
            return R.Ok(new JsonObject
            {
                ["id"] = price.Str("id"), ["locationNumber"] = location.Str("id"), ["version"] = price.Int("Version"), ["serviceId"] = LoungeServiceId,
                ["serviceCatalogueId"] = price.Str("ServiceCatalogueId"), ["categoryId"] = service?.Str("categoryId"), ["currencyId"] = price.Str("currencyId") ?? location.Str("currencyId"),
                ["availableFrom"] = price.Str("AvailableFrom"), ["availableTo"] = price.Str("AvailableTo") ?? "9999-12-31T00:00:00", ["creditLimit"] = 0,
                ["price"] = new JsonObject { ["pricingTypeId"] = 1, ["value"] = price.Dec("unitPrice"), ["pricingUnitId"] = 1, ["markup"] = 0, ["markupUnitId"] = 0, ["volumeDiscounts"] = new JsonArray(), ["effectivePrice"] = price.Dec("unitPrice") },
                ["productConfigurations"] = price.Get("ProductConfigurations")?.DeepClone(),
                ["options"] = new JsonObject { ["isDirectCustomerSale"] = true, ["isAllowedInShortNotice"] = true, ["canCreditInRZone"] = true, ["isDiscountable"] = false, ["showDirectSaleInStaff"] = price.Bool("Options.showDirectSaleInStaff"), ["isOneOff"] = true, ["isRecurring"] = false },
                ["isDeleted"] = false, ["createDate"] = price.Str("AvailableFrom")
            });
        }

        /// <summary>
        /// Inventory of the centres asked for, with its allocations: the seeded unavailable periods and
        /// the bookings on it in the window (cancelled ones aside). includeBooked=false leaves out the
        /// inventory that has a booking in the window.
        /// </summary>
        private static IEnumerable<JsonObject> Inventory(Req r)
        {
            var locations = r.QList("locationNumbers");
            var types = r.QList("productTypeId") ?? r.QList("productTypeIds");
            DateTime? from = r.QDate("availableFromDate"), to = r.QDate("availableToDate");
            foreach (var inventory in r.S.Set("inventories").Where(i => !i.Bool("isDeleted") && In(locations, i.Str("locationNumber")) && Is(r.Q("inventoryId"), i.Str("id"))
                         && (types == null || i.Objs("inventoryConfigurations").Any(c => types.Contains(c.Str("productTypeId"))))))
            {
                var bookings = r.S.Set("bookings").Where(b => Same(b.Str("inventoryId"), inventory.Str("id")) && b.Str("saleStatus") != "10010"
                                                              && Overlaps(b.Date("startDate"), b.Date("endDate"), from, to)).ToList();
                if (r.QBool("includeBooked") == false && bookings.Count > 0) continue;
                var view = inventory.Clone();
                var allocations = view.Arr("inventoryAllocations") ?? new JsonArray();
                foreach (var seeded in allocations.OfType<JsonObject>().Where(a => !Overlaps(a.Date("startDate"), a.Date("endDate"), from, to)).ToList()) allocations.Remove(seeded);
                foreach (var b in bookings)
                    allocations.Add(new JsonObject
                    {
                        ["startDate"] = b.Str("startDate"), ["endDate"] = b.Str("endDate"), ["unavailableReason"] = null, ["saleStatusId"] = b.Int("saleStatus"), ["endSaleTypeId"] = 0,
                        ["terminationDate"] = b.Str("terminationDate") ?? "0001-01-01T00:00:00", ["externalReferenceIds"] = b.Get("externalReferenceIds")?.DeepClone()
                    });
                view.Set("inventoryAllocations", allocations);
                yield return view;
            }
        }

        /// <summary>E.164-style formatting: digits only, the country's dialing code in front, the national length checked.</summary>
        private static IResult FormatPhoneNumbers(Req r)
        {
            var body = r.BodyObj;
            R.Require(body, "CountryISOCode2");
            var country = Must(r.S.Find("countries", body.Str("CountryISOCode2"), "Id"), "CountryISOCode2");
            var dial = country.Str("DialingCode");
            var lengths = country.Strs("phoneNumberLengths").Select(int.Parse).ToList();
            var formatted = new JsonArray();
            var invalid = new JsonArray();
            foreach (var number in body.Strs("PhoneNumbers"))
            {
                var digits = new string(number.Where(char.IsDigit).ToArray());
                if (number.TrimStart().StartsWith("+", StringComparison.Ordinal) || number.TrimStart().StartsWith("00", StringComparison.Ordinal))
                    digits = digits.TrimStart('0').StartsWith(dial, StringComparison.Ordinal) ? digits.TrimStart('0').Substring(dial.Length) : null;
                digits = digits?.TrimStart('0');
                if (digits != null && lengths.Contains(digits.Length)) formatted.Add($"+{dial} {digits}");
                else invalid.Add(number);
            }

            return R.Ok(new JsonObject { ["CountryISOCode2"] = country.Str("Id"), ["PhoneNumberFormat"] = "E164", ["FormattedPhoneNumbers"] = formatted, ["InvalidPhoneNumbers"] = invalid });
        }

        // ---- rule templates ----

        private static readonly Regex Placeholder = new Regex(@"\{([^{}]+)\}");

        /// <summary>The templates whose appliesTo matches the query, filled from the entities the query names.</summary>
        private static IResult RuleTemplates(Req r)
        {
            var matching = r.S.Set("ruleTemplates").Where(x => x.Get("appliesTo") is JsonObject applies && applies.All(rule =>
            {
                var value = r.Q(rule.Key);
                var accepted = (rule.Value as JsonArray)?.Select(J.Str).ToList() ?? new List<string>();
                return accepted.Any(a => a == null ? value == null : a == "*" ? value != null : Same(a, value));
            })).ToList();
            if (matching.Count == 0) return R.List(r, Enumerable.Empty<JsonObject>());
            var context = RuleContext(r);
            return R.List(r, matching.Select(x => (JsonObject)Fill(r, x.Get("template").DeepClone(), context)));
        }

        private static Dictionary<string, JsonObject> RuleContext(Req r)
        {
            var c = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
            var location = Location(r, r.Q("locationNumber"));
            if (location != null) c["location"] = location.Clone().Set("corporateVentureId", location.Ext("Titan/Centre/CorporateVentureId"));
            var account = Account(r, r.Q("accountId"));
            if (account != null) c["account"] = account;
            c["country"] = r.S.Find("countries", account?.Str("address.countryISOCode") ?? location?.Str("address.countryISOCode"), "Id");
            var contact = Contact(r, r.Q("contactId"));
            if (contact != null)
                c["contact"] = contact.Clone().Set("roles", new JsonObject
                {
                    ["invoice"] = account?.Objs("contacts").Any(l => Same(l.Str("contactId"), contact.Str("id")) && Roles(l).Contains(4)) ?? false
                });
            var booking = FindBooking(r, r.Q("ActionId") ?? r.Q("bookingId"));
            if (booking != null) c["booking"] = BookingFacts(r, booking);
            var sale = r.S.Find("sales", r.Q("saleId"));
            if (sale != null) c["sale"] = sale;
            var service = r.S.Find("services", r.Q("serviceId") ?? sale?.Str("serviceId"));
            if (service != null)
            {
                c["service"] = service.Clone().Set("recurringTypeId", service.Bool("options.isRecurring") ? "Recurring" : "OneOff");
                c["category"] = r.S.Find("serviceCategories", service.Str("categoryId"));
                c["price"] = ServicePrice(r, location?.Str("id"), service.Str("id"));
            }

            var lineIds = r.QList("invoiceLineItemIds");
            if (lineIds != null)
            {
                var lines = r.S.Set("invoices").SelectMany(i => i.Objs("LineItems")).Where(l => lineIds.Contains(l.Str("Id"))).ToList();
                c["lineItems"] = new JsonObject
                {
                    ["amount"] = lines.Sum(l => l.Dec("Amount")), ["remainingAmount"] = lines.Sum(l => l.Dec("Amount") - l.Objs("Credits").Sum(credit => credit.Dec("Amount"))),
                    ["remainingQuantity"] = lines.Sum(l => l.Dec("Quantity") - l.Objs("Credits").Sum(credit => credit.Dec("Quantity")))
                };
            }

            return c;
        }

        /// <summary>Fills every "{path??fallback}" of the template's strings; "{bookings}" and "{creditReasons}" as relationships become lists.</summary>
        private static JsonNode Fill(Req r, JsonNode node, Dictionary<string, JsonObject> context)
        {
            switch (node)
            {
                case JsonObject o:
                    foreach (var (key, value) in o.ToList())
                    {
                        if (Same(key, "relationships") && J.Str(value) is string token) o[key] = Relationships(r, token, context);
                        else o[key] = Fill(r, value?.DeepClone(), context);
                    }

                    return o;
                case JsonArray a:
                    var items = a.Select(i => Fill(r, i?.DeepClone(), context)).ToList();
                    a.Clear();
                    foreach (var i in items) a.Add(i);
                    return a;
                case JsonValue v when J.Str(v) is string s && s.Contains('{'):
                    return Placeholder.Replace(s, m => Resolve(m.Groups[1].Value, context) ?? "").Trim();
                default:
                    return node;
            }
        }

        private static string Resolve(string expression, Dictionary<string, JsonObject> context)
        {
            foreach (var option in expression.Split("??"))
            {
                if (option == "today") return J.Iso(DateTime.Today);
                var parts = option.Split('.');
                string value;
                if (parts.Length > 1 && context.ContainsKey(parts[0]))
                {
                    JsonNode node = context[parts[0]];
                    foreach (var part in parts.Skip(1))
                        node = node is JsonArray arr && int.TryParse(part, out var index) ? (index < arr.Count ? arr[index] : null) : (node as JsonObject).Get(part);
                    value = J.Str(node);
                }
                else value = parts.Length > 1 && Regex.IsMatch(parts[0], "^[a-zA-Z]+$") && !option.Contains(' ') ? null : option;
                if (!string.IsNullOrEmpty(value)) return value;
            }

            return null;
        }

        private static JsonArray Relationships(Req r, string token, Dictionary<string, JsonObject> context)
        {
            if (token == "{creditReasons}")
                return J.Array(r.S.Set("creditReasons").Select(x => new JsonObject
                {
                    ["RelationshipType"] = "CreditReason", ["Name"] = x.Str("Description"), ["CreditReasonName"] = x.Str("Description"), ["CreditReasonId"] = x.Str("Id")
                }));
            if (token == "{booking}") return context.TryGetValue("booking", out var chosen) ? AgreementRelationships(r, chosen) : new JsonArray();
            if (token != "{bookings}" || !context.TryGetValue("account", out var account)) return new JsonArray();
            var location = context.TryGetValue("location", out var l) ? l?.Str("id") : null;
            return J.Array(r.S.Set("bookings").Where(b => Same(b.Str("accountId"), account.Str("id")) && (location == null || Same(b.Str("locationNumber"), location))
                                                        && b.Date("endDate") >= DateTime.Today && b.Str("saleStatus") != "10010")
                .Select(b => new JsonObject
                {
                    ["RelationshipType"] = "Booking", ["Name"] = $"{b.Str("inventoryDescription")} ({b.Str("ProductName")})", ["SubTitle"] = b.Ext("Titan/Booking/SaleID"),
                    ["StartDate"] = b.Str("startDate"), ["EndDate"] = b.Str("endDate"), ["Mandatory"] = false, ["Quantity"] = 1, ["ProductTypeId"] = b.Int("productTypeId"),
                    ["IsLongTerm"] = KeyRefs(r, "ProductType").FirstOrDefault(k => Same(k.Str("id"), b.Str("productTypeId")))?.Bool("options.isLongTerm") ?? false,
                    ["ExternalReferenceIds"] = new JsonArray(new JsonObject { ["SystemName"] = "Titan/InventorySale/InventorySaleID", ["Identifier"] = b.Ext("Titan/InventorySale/InventorySaleID") }),
                    ["Pricing"] = new JsonObject { ["UnitType"] = "Currency", ["CurrencyCode"] = b.Str("currencyCode"), ["UnitPrice"] = b.Str("price"), ["TotalPrice"] = b.Str("price") }
                }));
        }

        /// <summary>
        /// The amended agreement as a "Booking" relationship (its dates, product, price and currency), its
        /// centre's agreement options (what can be sent per product type, the offers it runs), the long-term
        /// product types it may change to and the variants of its own product type.
        /// </summary>
        private static JsonArray AgreementRelationships(Req r, JsonObject booking)
        {
            var location = booking.Str("locationNumber");
            var decimals = r.S.Set("countries").FirstOrDefault(c => Same(c.Str("CurrencyId"), booking.Str("currencyCode")))?.Extended("currencyDecimalPrecision") ?? "2";
            var agreement = new JsonObject
            {
                ["relationshipType"] = "Booking", ["name"] = booking.Str("inventoryDescription"), ["startDate"] = booking.Str("startDate"), ["endDate"] = booking.Str("endDate"),
                ["productTypeId"] = booking.Int("productTypeId"), ["productVariantId"] = booking.Int("productVariantId"), ["price"] = booking.Dec("price"),
                ["currencyFormatting"] = "#,##0" + (decimals == "0" ? "" : "." + new string('0', int.Parse(decimals, Inv))),
                ["currency"] = r.S.Find("currencies", booking.Str("currencyCode"))?.Clone()
            };
            var options = new JsonObject();
            foreach (var osa in r.S.Set("osaConfigurations").Where(o => Same(o.Str("locationNumber"), location)))
                options[osa.Str("productTypeId")] = new JsonObject { ["internal"] = osa.Bool("internal"), ["external"] = osa.Bool("external"), ["print"] = osa.Bool("print") };
            var centre = new JsonObject
            {
                ["relationshipType"] = "OsaConfiguration", ["name"] = Location(r, location)?.Str("name"), ["productOsaConfigurations"] = options,
                ["locationOffers"] = J.Array(r.S.Set("locationOffers").Where(o => Same(o.Str("locationNumber"), location)))
            };
            var products = KeyRefs(r, "ProductType").Where(k => k.Bool("options.isLongTerm")).Select(k => new JsonObject
            {
                ["relationshipType"] = "ProductType", ["name"] = k.Str("description"), ["productTypeId"] = k.Int("id"), ["productTypeName"] = k.Str("description")
            });
            var variants = r.S.Set("productVariants").Where(v => Same(v.Str("productTypeId"), booking.Str("productTypeId"))).Select(v => new JsonObject
            {
                ["relationshipType"] = "ProductVariantType", ["name"] = v.Str("name"), ["productTypeId"] = v.Int("productTypeId"), ["productVariantId"] = v.Int("id"), ["productVariantName"] = v.Str("name")
            });
            return J.Array(new[] { agreement, centre }.Concat(products).Concat(variants));
        }
    }
}
