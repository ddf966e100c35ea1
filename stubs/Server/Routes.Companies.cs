// Stand-in for the app's backend and sign-in service: company routes. Companies (accounts,
// contacts, notes, the customer search index of advancedsearch), Memberships and Customers
// (payment-management e-mail).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private const string CompanyRef = "Titan/Company/CompanyID";
        private const string ContactRef = "Titan/Contact/ContactID";

        private static void Companies(Table t)
        {
            t.Get("Companies", "accounts/{id}", r => R.OkOr404(AccountView(r, Account(r, r["id"]))));
            t.Put("Companies", "accounts/{id}", r => R.Ok(AccountView(r, UpdateAccount(r, r["id"]))));
            t.Put("Companies", "async/accounts/{id}", r => { var a = UpdateAccount(r, r["id"]); return R.Job(r, a.Str("id"), AccountView(r, a)); });
            t.Post("Companies", "accounts", r => R.Ok(AccountView(r, CreateAccount(r, r.BodyObj))));
            t.Post("Companies", "contacts", r => R.Ok(CreateContact(r, r.BodyObj)));
            t.Post("Companies", "accountwithcontact", r =>
            {
                var body = r.BodyObj;
                if (body.Get("Account") is not JsonObject account || body.Get("Contact") is not JsonObject contact) throw R.Bad("Account and Contact are required");
                var newAccount = CreateAccount(r, account, validateOnly: true);
                var newContact = CreateContact(r, contact);
                newAccount = CreateAccount(r, account);
                Link(newAccount, newContact.Str("id"), 1, 4);
                return R.Job(r, newAccount.Str("id"), AccountView(r, newAccount));
            });
            t.Post("Companies", "accounts/{accountId}/contact", r =>
            {
                var account = Found(Account(r, r["accountId"]));
                var contact = CreateContact(r, r.BodyObj);
                var hasPrimary = account.Objs("contacts").Any(c => Roles(c).Contains(1));
                Link(account, contact.Str("id"), hasPrimary ? 2 : 1);
                account.Set("timeStamp", r.S.NewTimeStamp());
                return R.Job(r, contact.Str("id"), contact);
            });
            t.Put("Companies", "async/contacts/{contactId}", r =>
            {
                var stored = Found(Contact(r, r["contactId"]));
                var body = r.BodyObj.Clone();
                ValidateContact(body);
                if (body.Has("timeStamp") && body.Str("timeStamp") != stored.Str("timeStamp")) return R.Failed(r, stored.Str("id"), "The contact was changed since it was read (timeStamp differs)");
                body.Set("id", stored.Str("id")).Set("timeStamp", r.S.NewTimeStamp()).Set("editDate", Now());
                if (!body.Has("externalReferenceIds")) body.Set("externalReferenceIds", stored.Get("externalReferenceIds")?.DeepClone());
                Replace(r, "contacts", stored, body);
                return R.Job(r, body.Str("id"), body);
            });
            t.Get("Companies", "accounts/notes", r =>
            {
                var account = AccountsByReference(r).FirstOrDefault();
                return R.OkOr404(account == null ? null : r.S.Find("accountNotes", account.Str("id"), "accountId"));
            });
            t.Get("Companies", "accounts", r => R.List(r, AccountsByReference(r).Where(a =>
                    Is(r.Q("countryISOCode"), a.Str("address.countryISOCode")) && Matches(r.Q("name"), a.Str("name"))
                    && (r.Q("accountType") == null || a.Strs("accountTypeIds").Contains(r.Q("accountType")))
                    && (r.QList("locationNumbers") is not List<string> locs || locs.Contains(a.Str("homeLocationNumber")) || a.Strs("locationNumbers").Intersect(locs).Any())
                    && (r.Q("contactId") == null || a.Objs("contacts").Any(c => Same(c.Str("contactId"), r.Q("contactId")))))
                .Select(a => AccountView(r, a))));
            t.Get("Companies", "accounts/{accountId}/contacts", r =>
            {
                var account = Found(Account(r, r["accountId"]));
                return R.List(r, account.Objs("contacts").Select(link => ContactView(r, Contact(r, link.Str("contactId")), account)).Where(c => c != null));
            });
            t.Get("Companies", "contacts/{id}", r => R.OkOr404(ContactView(r, Contact(r, r["id"]), null)));
            t.Get("Companies", "contacts", r =>
            {
                string system = r.Q("externalReferenceInfo.systemName"), id = r.Q("externalReferenceInfo.identifier");
                return R.List(r, r.S.Set("contacts").Where(c => (system == null || Same(c.Ext(system), id)) && Matches(r.Q("name"), FullName(c))).Select(c => ContactView(r, c, null)));
            });
            t.Post("Companies", "advancedsearch", CustomerSearch);

            t.Get("Memberships", "contacts/{contactId}/memberships", r => R.List(r, r.S.Set("memberships").Where(m => Same(m.Str("contactId"), r["contactId"]) && !m.Bool("isDeleted"))));

            t.Post("Customers", "contacts/{contactId}/SendPaymentManagementEmail", r =>
            {
                var contact = Found(Contact(r, r["contactId"]));
                var email = contact.Str("email.email");
                if (string.IsNullOrEmpty(email)) return R.Failed(r, contact.Str("id"), "The contact has no e-mail address");
                Save(r, "outbox", new JsonObject
                {
                    ["id"] = "MAIL-" + r.S.NextNumber(), ["to"] = email, ["subject"] = "Manage your payment details", ["contactId"] = contact.Str("id"), ["sentBy"] = r.Me.Str("id"), ["sentAt"] = Now(),
                    ["body"] = $"Dear {FullName(contact)}, use the link in this e-mail to add or change the card or bank account we charge."
                });
                return R.Job(r, contact.Str("id"));
            });
        }

        /// <summary>Accounts, filtered by query.externalReferenceInfo.systemName/identifier when given.</summary>
        private static IEnumerable<JsonObject> AccountsByReference(Req r)
        {
            string system = r.Q("externalReferenceInfo.systemName"), id = r.Q("externalReferenceInfo.identifier");
            return r.S.Set("accounts").Where(a => !a.Bool("isDeleted") && (system == null || Same(a.Ext(system), id)));
        }

        /// <summary>An account as both Account and AccountDto read it (externalReferences and externalReferenceIds), with its country name.</summary>
        private static JsonObject AccountView(Req r, JsonObject account)
        {
            if (account == null) return null;
            var view = account.Clone();
            view.Set("externalReferences", account.Get("externalReferenceIds")?.DeepClone() ?? new JsonArray());
            view.Set("CountryName", r.S.Find("countries", account.Str("address.countryISOCode"), "Id")?.Str("Name"));
            return view;
        }

        /// <summary>A contact; within an account its isPrimary comes from the account's Primary role.</summary>
        private static JsonObject ContactView(Req r, JsonObject contact, JsonObject account)
        {
            if (contact == null) return null;
            var view = contact.Clone();
            if (account != null)
                view.Set("isPrimary", account.Objs("contacts").Any(c => Same(c.Str("contactId"), contact.Str("id")) && Roles(c).Contains(1)));
            return view;
        }

        private static void Link(JsonObject account, string contactId, params int[] roles)
        {
            var contacts = account.Arr("contacts");
            if (contacts == null) account.Set("contacts", contacts = new JsonArray());
            contacts.Add(new JsonObject { ["contactId"] = contactId, ["contactRoleId"] = new JsonArray(roles.Select(x => (JsonNode)x).ToArray()) });
        }

        /// <summary>The role ids of an account's contact link (the client reads contactRoleId as a list of numbers).</summary>
        private static List<int> Roles(JsonObject link) =>
            link.Arr("contactRoleId")?.Select(x => x is JsonObject o ? o.Int("contactRoleId") : (int)J.Dec(x)).ToList() ?? new List<int>();

        private static void ValidateAccount(Req r, JsonObject a)
        {
            R.Require(a, "name", "homeLocationNumber");
            Must(Location(r, a.Str("homeLocationNumber")), "homeLocationNumber");
            if (a.Str("address.countryISOCode") is string iso && r.S.Find("countries", iso, "Id") == null) throw R.Bad($"Unknown country {iso}");
            if (a.Str("email.email") is string email && email.Length > 0 && !email.Contains('@')) throw R.Bad($"Invalid e-mail address {email}");
        }

        private static JsonObject CreateAccount(Req r, JsonObject body, bool validateOnly = false)
        {
            var a = body.Clone();
            ValidateAccount(r, a);
            if (validateOnly) return a;
            if (a.Get("externalReferences") is JsonArray refs && !a.Has("externalReferenceIds")) a.Set("externalReferenceIds", refs.DeepClone());
            a.Remove("externalReferences");
            a.Remove("CountryName");
            a.Remove("SelectedCustomer");
            var titan = r.S.Set("accounts").Select(x => R.ParseInt(x.Ext(CompanyRef)) ?? 0).DefaultIfEmpty(5000).Max() + 1;
            var ids = a.Arr("externalReferenceIds") ?? new JsonArray();
            ids.Add(new JsonObject { ["SystemName"] = CompanyRef, ["identifier"] = titan.ToString(Inv) });
            a.Set("externalReferenceIds", ids.DeepClone()).Set("id", Guid.NewGuid().ToString()).Set("timeStamp", r.S.NewTimeStamp())
             .Set("createDate", Now()).Set("editDate", Now()).Set("modifiedBy", r.Me.Str("id")).Set("isBlocked", false).Set("isDeleted", false);
            if (a.Arr("contacts") == null) a.Set("contacts", new JsonArray());
            // An account created without a type is a customer account (1000), the type the customer picker lists.
            if (a.Arr("accountTypeIds") is not JsonArray types || types.Count == 0) a.Set("accountTypeIds", new JsonArray(1000));
            if (a.Arr("locationNumbers") is not JsonArray locs || locs.Count == 0) a.Set("locationNumbers", J.Array(a.Str("homeLocationNumber")));
            return Save(r, "accounts", a);
        }

        private static JsonObject UpdateAccount(Req r, string id)
        {
            var stored = Found(Account(r, id));
            var a = r.BodyObj.Clone();
            if (a.Has("id") && !Same(a.Str("id"), id)) throw R.Bad("The body's id differs from the account in the path");
            ValidateAccount(r, a);
            if (a.Has("timeStamp") && a.Str("timeStamp") != stored.Str("timeStamp")) throw R.Conflict("The account was changed since it was read (timeStamp differs)");
            if (a.Get("externalReferences") is JsonArray refs && !a.Has("externalReferenceIds")) a.Set("externalReferenceIds", refs.DeepClone());
            foreach (var derived in new[] { "externalReferences", "CountryName", "SelectedCustomer" }) a.Remove(derived);
            foreach (var kept in new[] { "contacts", "externalReferenceIds", "createDate", "isBlocked" })
                if (!a.Has(kept)) a.Set(kept, stored.Get(kept)?.DeepClone());
            a.Set("id", stored.Str("id")).Set("timeStamp", r.S.NewTimeStamp()).Set("editDate", Now()).Set("modifiedBy", r.Me.Str("id"));
            Replace(r, "accounts", stored, a);
            return a;
        }

        private static void ValidateContact(JsonObject c)
        {
            R.Require(c, "firstName", "lastName");
            if (c.Str("email.email") is string email && email.Length > 0 && !email.Contains('@')) throw R.Bad($"Invalid e-mail address {email}");
        }

        private static JsonObject CreateContact(Req r, JsonObject body)
        {
            var c = body.Clone();
            ValidateContact(c);
            var titan = r.S.Set("contacts").Select(x => R.ParseInt(x.Ext(ContactRef)) ?? 0).DefaultIfEmpty(8000).Max() + 1;
            var ids = c.Arr("externalReferenceIds")?.DeepClone().AsArray() ?? new JsonArray();
            ids.Add(new JsonObject { ["SystemName"] = ContactRef, ["identifier"] = titan.ToString(Inv) });
            ids.Add(new JsonObject { ["SystemName"] = "Titan/Contact/CreditCardContactID", ["identifier"] = "1" + titan.ToString(Inv) });
            c.Set("externalReferenceIds", ids).Set("id", Guid.NewGuid().ToString()).Set("timeStamp", r.S.NewTimeStamp()).Set("createDate", Now()).Set("editDate", Now());
            if (!c.Has("isActive")) c.Set("isActive", true);
            if (c.Arr("paymentCards") == null) c.Set("paymentCards", new JsonArray());
            return Save(r, "contacts", c);
        }

        // ---- customer search (advancedsearch) ----

        /// <summary>
        /// The search index, built from the stored accounts and contacts: one Account document per
        /// account and one Contact document per contact of each account, every one with
        /// indexDocumentType and RecordType "Main".
        /// </summary>
        private static IEnumerable<JsonObject> SearchIndex(Req r)
        {
            foreach (var account in r.S.Set("accounts").Where(a => !a.Bool("isDeleted")))
            {
                var home = Location(r, account.Str("homeLocationNumber"));
                var accountFields = new JsonObject
                {
                    ["RecordType"] = "Main", ["AccountId"] = account.Str("id"), ["AccountName"] = account.Str("name"), ["AccountDescription"] = account.Str("description"),
                    ["AccountEmails"] = J.Array(account.Str("email.email") ?? ""), ["AccountIsBlocked"] = account.Bool("isBlocked"),
                    ["AccountTypeIds"] = J.Array(account.Strs("accountTypeIds").ToArray()), ["AccountCountryISOCode"] = account.Str("address.countryISOCode"),
                    ["AccountCity"] = account.Str("address.city"), ["AccountStreet1"] = account.Str("address.street1"), ["AccountZIPCode"] = account.Str("address.zipCode"),
                    ["AccountPhoneNumbers"] = J.Array(account.Str("phone.number") ?? ""), ["AccountHomeLocationNumber"] = account.Str("homeLocationNumber"),
                    ["AccountHomeLocationName"] = home?.Str("name"), ["AccountHomeLocationIsOpsCentre"] = home?.Bool("isOpsCentre"), ["AccountHomeLocationBrandId"] = home?.Str("brandId"),
                    ["AccountHomeLocationExternalReferences"] = home?.Get("externalReferenceIds")?.DeepClone() ?? new JsonArray(),
                    ["AccountExternalReferences"] = account.Get("externalReferenceIds")?.DeepClone() ?? new JsonArray(),
                    ["AccountLocationNumbers"] = J.Array(account.Strs("locationNumbers").ToArray()), ["CompanyDetailsTabIndex"] = 0,
                    ["id"] = account.Str("id"), ["name"] = account.Str("name"), ["addressLine1"] = account.Str("address.street1"), ["suburb"] = account.Str("address.city"),
                    ["state"] = account.Str("address.stateOrProvince"), ["genericCountryCode"] = account.Str("address.countryISOCode"), ["phoneNumber"] = account.Str("phone.number")
                };
                var contactDocs = new List<JsonObject>();
                foreach (var link in account.Objs("contacts"))
                {
                    var contact = Contact(r, link.Str("contactId"));
                    if (contact == null) continue;
                    var doc = accountFields.Clone();
                    doc["indexDocumentType"] = "Contact";
                    doc["IndexKey"] = $"C-{contact.Str("id")}-{account.Str("id")}";
                    doc["ContactId"] = contact.Str("id");
                    doc["ContactFirstName"] = contact.Str("firstName");
                    doc["ContactLastName"] = contact.Str("lastName");
                    doc["ContactJobTitle"] = contact.Str("jobTitle");
                    doc["ContactIsActive"] = contact.Bool("isActive");
                    doc["ContactRoleIds"] = new JsonArray(Roles(link).Select(x => (JsonNode)x).ToArray());
                    doc["ContactEmails"] = J.Array(contact.Str("email.email") ?? "");
                    doc["ContactPhoneNumbers"] = J.Array(contact.Str("phone.number") ?? "");
                    doc["ContactExternalReferences"] = contact.Get("externalReferenceIds")?.DeepClone() ?? new JsonArray();
                    doc["ContactMemberships"] = J.Array(r.S.Set("memberships").Where(m => Same(m.Str("contactId"), contact.Str("id")) && !m.Bool("isDeleted")));
                    doc["MembershipIds"] = J.Array(r.S.Set("memberships").Where(m => Same(m.Str("contactId"), contact.Str("id"))).Select(m => m.Str("id")).ToArray());
                    contactDocs.Add(doc);
                    yield return doc;
                }

                var accountDoc = accountFields.Clone();
                accountDoc["indexDocumentType"] = "Account";
                accountDoc["IndexKey"] = "A-" + account.Str("id");
                accountDoc["Contacts"] = J.Array(contactDocs);
                yield return accountDoc;
            }
        }

        /// <summary>
        /// The search: the OData filter of the body, the words of searchText (a trailing '*' is a prefix
        /// match) over names, e-mails, cities and Titan ids, scored by how many words hit a name, ordered
        /// by score then orderBy, paged by the body's page/pageSize or the continuation token.
        /// </summary>
        private static IResult CustomerSearch(Req r)
        {
            var query = r.BodyObj;
            var filter = OData.Compile(query.Str("filter"));
            var text = r.Raw("searchText") ?? query.Str("search");
            var words = (text ?? "").Replace("*", " ").Replace("-", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string Haystack(JsonObject d) => string.Join(" ", new[] { "AccountName", "ContactFirstName", "ContactLastName", "AccountCity", "AccountStreet1", "AccountZIPCode" }.Select(f => d.Str(f))
                .Concat(d.Strs("AccountEmails")).Concat(d.Strs("ContactEmails")).Concat(d.Objs("AccountExternalReferences").Concat(d.Objs("ContactExternalReferences")).Select(x => x.Str("identifier"))));
            var hits = SearchIndex(r).Where(filter).Where(d => words.All(w => Contains(Haystack(d), w)))
                .Select(d => (Score: 1.0 + words.Count(w => Contains(d.Str("AccountName"), w) || Contains(d.Str("ContactLastName"), w)), Doc: d));
            var order = query.Strs("orderBy").FirstOrDefault();
            var ordered = hits.OrderByDescending(h => h.Score);
            if (order != null)
            {
                var parts = order.Split(' ');
                ordered = parts.Length > 1 && Same(parts[1], "desc") ? ordered.ThenByDescending(h => h.Doc.Str(parts[0])) : ordered.ThenBy(h => h.Doc.Str(parts[0]));
            }

            var all = ordered.ToList();
            var page = R.Slice(r, all, query.Int("pageSize") is int size && size > 0 ? size : query.Int("top") is int top && top > 0 ? top : null, query.Int("page") > 0 ? query.Int("page") : null);
            return R.Ok(new JsonObject
            {
                ["results"] = new JsonArray(page.Select(h => (JsonNode)new JsonObject { ["score"] = h.Score, ["document"] = h.Doc.Clone() }).ToArray()),
                ["@odata.count"] = all.Count
            });
        }
    }
}
