// Stand-in for the app's backend and sign-in service: operations routes. Operations (ticket
// search, the service-request catalogue, new tickets from the catalogue, CRM tickets and expense
// inquiries sent as multipart with attachments, attachments), Efiles (e-files, multipart upload,
// download tokens and download) and the IT-help site the app also calls (RSS search, votes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private static void Operations(Table t)
        {
            t.Post("Operations", "servicerequests/advancedsearch", TicketSearch);
            // The dead SearchServiceRequestTickets posts here through the unregistered "OperationsSearch" API (skip/top paging).
            t.Post("Operations", "TicketSearchRequest", TicketSearch);
            t.Get("Operations", "servicerequests/catalogue", r => R.List(r, r.S.Set("catalogue").Where(c =>
                Is(r.Q("serviceRequestTypeName"), c.Str("serviceRequestTypeName")) && Is(r.Q("serviceRequestSource"), c.Str("serviceRequestSource")) && !c.Bool("isDeleted"))));
            t.Get("Operations", "servicerequests/catalogue/{id}", r => R.OkOr404(r.S.Set("catalogue").FirstOrDefault(c =>
                Same(c.Str("serviceRequestTypeId"), r["id"]) && Is(r.Q("serviceRequestSource"), c.Str("serviceRequestSource")))));
            t.Post("Operations", "servicerequests", CreateTicket);
            t.Post("Operations", "servicerequests/crm", CreateCrmTicket);
            t.Get("Operations", "attachments/{*path}", r => r.S.Files.TryGetValue("attachments/" + r["path"], out var file)
                ? Results.Bytes(file.Data, file.ContentType, file.FileName) : R.NotFound());

            t.Get("Efiles", "efiles", r =>
            {
                // Category 0 is the client's "every category".
                var category = r.Q("categoryId") == "0" ? null : r.Q("categoryId");
                var files = r.S.Set("efiles").Where(e => Is(r.Q("accountId"), e.Str("accountId")) && Is(category, e.Str("categoryId")) && Is(r.Q("locationNumber"), e.Str("locationNumber")));
                files = Contains(r.Q("orderBy"), "asc") ? files.OrderBy(e => e.Date("createDate")) : files.OrderByDescending(e => e.Date("createDate"));
                return R.List(r, files.Select(e => EfileView(r, e)));
            });
            t.Get("Efiles", "efiles/{id}", r => R.OkOr404(EfileView(r, r.S.Find("efiles", r["id"]))));
            t.Delete("Efiles", "efiles/{id}", r =>
            {
                var efile = Found(r.S.Find("efiles", r["id"]));
                if (r.Raw("timestamp") != Timestamp(efile)) throw R.Conflict($"The timestamp does not match e-file {efile.Str("id")} (it is {Timestamp(efile)})");
                r.S.Set("efiles").Remove(efile);
                r.S.Files.Remove("efile/" + efile.Str("id"));
                return R.Empty();
            });
            t.Post("Efiles", "documents/upload", UploadEfile);
            t.Get("Efiles", "documents/{id}/download-token", r =>
            {
                var efile = Found(r.S.Find("efiles", r["id"]));
                var token = WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(18));
                var expires = DateTime.UtcNow.AddMinutes(10);
                Save(r, "downloadTokens", new JsonObject { ["token"] = token, ["efileId"] = efile.Str("id"), ["expiresOn"] = expires.ToString("o") });
                return R.Ok(new JsonObject { ["token"] = token, ["url"] = r.Url("Efiles", $"documents/{efile.Str("id")}/download?token={token}"), ["expiresOn"] = expires.ToString("o") });
            });
            t.Get("Efiles", "documents/{id}/download", DownloadEfile, Access.Open);
            t.Get("Efiles", "download/efiles/{id}", DownloadEfile, Access.Open);
        }

        // ---- tickets ----

        private static IResult TicketSearch(Req r)
        {
            var query = r.BodyObj;
            var filter = OData.Compile(query.Str("filter"));
            var words = (r.Raw("searchtext") ?? query.Str("search") ?? "").Replace("*", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<JsonObject> found = r.S.Set("serviceRequests").Where(filter).Where(d => words.All(w =>
                Contains(d.Str("description"), w) || Contains(d.Str("id"), w) || Contains(d.Str("accountName"), w) || Contains(d.Str("requesterEmail"), w)));
            IOrderedEnumerable<JsonObject> ordered = null;
            foreach (var order in query.Strs("orderBy"))
            {
                var parts = order.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var desc = parts.Length > 1 && Same(parts[1], "desc");
                Func<JsonObject, DateTime?> key = d => d.Date(parts[0]);
                ordered = ordered == null ? (desc ? found.OrderByDescending(key) : found.OrderBy(key)) : (desc ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }

            var all = (ordered ?? found.OrderByDescending(d => d.Date("createDate"))).ToList();
            int? size = query.Int("pageSize") > 0 ? query.Int("pageSize") : query.Int("top") > 0 ? query.Int("top") : null;
            int? number = query.Int("page") > 0 ? query.Int("page") : size != null && query.Int("skip") > 0 ? query.Int("skip") / size + 1 : null;
            var page = R.Slice(r, all, size, number);
            return R.Ok(new JsonObject
            {
                ["results"] = new JsonArray(page.Select(d => (JsonNode)new JsonObject { ["score"] = 1, ["document"] = d.Clone() }).ToArray()),
                ["@odata.count"] = all.Count
            });
        }

        /// <summary>A ticket from a catalogue entry: every Required field of the entry must have a value; the fields become the description, the files its attachments.</summary>
        private static IResult CreateTicket(Req r)
        {
            var request = r.BodyObj;
            R.Require(request, "serviceRequestTypeId", "requesterEmail");
            var entry = Must(r.S.Set("catalogue").FirstOrDefault(c => Same(c.Str("serviceRequestTypeId"), request.Str("serviceRequestTypeId"))), "serviceRequestTypeId");
            var values = request.Objs("externalReferenceIds").ToList();
            foreach (var field in entry.Objs("externalReferenceIds"))
            {
                var rule = field.Str("identifier") ?? "";
                if (rule.StartsWith("Required|", StringComparison.Ordinal) && !rule.Contains("TypeOf:File")
                    && string.IsNullOrWhiteSpace(values.FirstOrDefault(v => Same(v.Str("SystemName"), field.Str("SystemName")))?.Str("identifier")))
                    throw R.Bad($"The field '{field.Str("SystemName")}' is required");
            }

            var titanCompany = values.FirstOrDefault(v => Same(v.Str("SystemName"), "Titan Company ID"))?.Str("identifier");
            var account = titanCompany == null ? null : r.S.Set("accounts").FirstOrDefault(a => a.Ext(CompanyRef) == titanCompany);
            var number = r.S.NextNumber();
            var description = new StringBuilder($"<p>{WebUtility.HtmlEncode(request.Str("description") ?? entry.Str("serviceRequestTypeName"))}</p>");
            // Files come as "name,base64" under Samanage/Attachment or under a File field of the entry; they are kept as the ticket's attachments.
            var fileFields = entry.Objs("externalReferenceIds").Where(f => (f.Str("identifier") ?? "").Contains("TypeOf:File")).Select(f => f.Str("SystemName")).Append("Samanage/Attachment").ToList();
            var files = new JsonArray();
            foreach (var v in values.Where(v => !string.IsNullOrEmpty(v.Str("identifier")) && fileFields.Any(f => Same(f, v.Str("SystemName")))))
            {
                var comma = v.Str("identifier").IndexOf(',');
                byte[] data;
                try { data = Convert.FromBase64String(v.Str("identifier").Substring(comma + 1)); }
                catch (FormatException) { throw R.Bad($"The file of '{v.Str("SystemName")}' is not 'name,base64'"); }
                var path = $"SR-{number}/{Path.GetFileName(comma > 0 ? v.Str("identifier").Substring(0, comma) : "attachment")}";
                var type = new FileExtensionContentTypeProvider().TryGetContentType(path, out var known) ? known : "application/octet-stream";
                r.S.Files["attachments/" + path] = new StoredFile(data, Path.GetFileName(path), type);
                files.Add(path);
                if (type.StartsWith("image/", StringComparison.Ordinal)) description.Append($"<img class=\"preview-image\" src=\"/attachments/{path}\">");
            }

            foreach (var v in values.Where(v => !string.IsNullOrEmpty(v.Str("identifier")) && !Same(v.Str("SystemName"), "CC") && !fileFields.Any(f => Same(f, v.Str("SystemName")))))
                description.Append($"<p><b>{WebUtility.HtmlEncode(v.Str("SystemName"))}</b>: {WebUtility.HtmlEncode(v.Str("identifier"))}</p>");
            var tags = request.Strs("defaultTags").Count > 0 ? request.Strs("defaultTags") : entry.Strs("defaultTags");
            var refs = new JsonArray(new JsonObject { ["SystemName"] = "Samanage/Incident/Number", ["identifier"] = number });
            if (account != null) refs.Add(new JsonObject { ["SystemName"] = CompanyRef, ["identifier"] = titanCompany });
            var ticket = Save(r, "serviceRequests", new JsonObject
            {
                ["id"] = "SR-" + number, ["statusReasonId"] = "New", ["source"] = "1024", ["subSource"] = "1008", ["categoryId"] = entry.Str("serviceRequestTypeId"), ["subCategoryId"] = null,
                ["accountId"] = account?.Str("id"), ["accountName"] = account?.Str("name"), ["contactId"] = null, ["assignedTeam"] = "IT Service Desk", ["assignedUser"] = null,
                ["type"] = entry.Str("type"), ["hiddenFromLocation"] = false, ["requesterEmail"] = request.Str("requesterEmail"), ["description"] = description.ToString(),
                ["editDate"] = Now(), ["locationNumber"] = request.Str("locationNumber"), ["serviceRequestSource"] = request.Str("serviceRequestSource") ?? entry.Str("serviceRequestSource"),
                ["createDate"] = Now(), ["externalReferenceIds"] = refs, ["state"] = "Open", ["resolvedDate"] = null, ["closedDate"] = null,
                ["tagsList"] = new JsonArray(tags.Select((n, i) => (JsonNode)new JsonObject { ["name"] = n, ["isDefault"] = i == 0 }).ToArray()),
                ["copyEmails"] = request.Get("copyEmails")?.DeepClone(), ["attachments"] = files, ["createdBy"] = r.Me.Str("id")
            });
            return R.Job(r, ticket.Str("id"), ticket);
        }

        /// <summary>
        /// A CRM case (or an expense inquiry) sent as multipart: the "object" part is the request as
        /// JSON, each "attachment" part a file, kept under attachments/{case}/{file name}; images
        /// appear in the case description.
        /// </summary>
        private static IResult CreateCrmTicket(Req r)
        {
            var form = r.Form ?? throw R.Bad("A multipart/form-data body is required");
            var part = form["object"].FirstOrDefault() ?? throw R.Bad("The 'object' part is missing");
            JsonObject request;
            try { request = J.Parse(part) as JsonObject ?? throw R.Bad("The 'object' part must be a JSON object"); }
            catch (System.Text.Json.JsonException) { throw R.Bad("The 'object' part is not valid JSON"); }
            R.Require(request, "subCategoryId", "requesterEmail");
            if (!KeyRefExists(r, "TicketingSubCategory", request.Str("subCategoryId"))) throw R.Bad($"Unknown subCategoryId {request.Str("subCategoryId")}");
            if (request.Has("source") && !KeyRefExists(r, "TicketingSource", request.Str("source"))) throw R.Bad($"Unknown source {request.Str("source")}");
            if (string.IsNullOrWhiteSpace(request.Str("description")) && string.IsNullOrWhiteSpace(request.Str("xmlContent"))) throw R.Bad("A description or xmlContent is required");
            // An expense inquiry sends the centre context's ids as accountId/categoryId, so an unknown account is kept as sent.
            var account = Account(r, request.Str("accountId"));
            var number = r.S.NextNumber();
            var id = "CAS-" + number;
            var description = new StringBuilder(request.Str("description") ?? "");
            var files = new JsonArray();
            foreach (var file in form.Files.Where(f => f.Name == "attachment"))
            {
                using var data = new MemoryStream();
                file.CopyTo(data);
                if (data.Length == 0) throw R.Bad($"The attachment {file.FileName} is empty");
                var path = $"{id}/{Path.GetFileName(file.FileName)}";
                r.S.Files["attachments/" + path] = new StoredFile(data.ToArray(), Path.GetFileName(file.FileName), file.ContentType ?? "application/octet-stream");
                files.Add(path);
                if ((file.ContentType ?? "").StartsWith("image/", StringComparison.OrdinalIgnoreCase)) description.Append($"<img class=\"preview-image\" src=\"/attachments/{path}\">");
            }

            var refs = request.Arr("externalReferenceIds")?.DeepClone().AsArray() ?? new JsonArray();
            refs.Add(new JsonObject { ["SystemName"] = "Dynamics/Case/CaseId", ["identifier"] = Guid.NewGuid().ToString() });
            refs.Add(new JsonObject { ["SystemName"] = "Dynamics/Case/CaseNumber", ["identifier"] = id });
            if (account != null) refs.Add(new JsonObject { ["SystemName"] = CompanyRef, ["identifier"] = account.Ext(CompanyRef) });
            var ticket = Save(r, "serviceRequests", new JsonObject
            {
                ["id"] = id, ["statusReasonId"] = "1000", ["source"] = request.Str("source") ?? "1016", ["subSource"] = request.Str("subSource") ?? "1008", ["categoryId"] = request.Str("categoryId"),
                ["subCategoryId"] = request.Str("subCategoryId"), ["accountId"] = account?.Str("id") ?? request.Str("accountId"), ["accountName"] = account?.Str("name"), ["contactId"] = request.Str("contactId"),
                ["assignedTeam"] = null, ["assignedUser"] = null, ["type"] = request.Str("type") ?? "Query", ["hiddenFromLocation"] = false, ["requesterEmail"] = request.Str("requesterEmail"),
                ["description"] = description.ToString(), ["xmlContent"] = request.Str("xmlContent"), ["editDate"] = Now(), ["locationNumber"] = request.Str("locationNumber"),
                ["serviceRequestSource"] = "CRM", ["createDate"] = Now(), ["externalReferenceIds"] = refs, ["state"] = "Open", ["resolvedDate"] = null, ["closedDate"] = null,
                ["tagsList"] = new JsonArray(new JsonObject { ["name"] = account != null ? "company" : "personal", ["isDefault"] = true }), ["attachments"] = files, ["createdBy"] = r.Me.Str("id")
            });
            return R.Job(r, ticket.Str("id"), ticket);
        }

        // ---- e-files ----

        /// <summary>The e-file with its links (rel 3 = EfileDownload, the address of its bytes, whose last segment is the id) and its timestamp.</summary>
        private static JsonObject EfileView(Req r, JsonObject efile)
        {
            if (efile == null) return null;
            var view = efile.Clone();
            var href = r.Url("Efiles", "efiles/" + efile.Str("id"));
            view.Set("links", new JsonArray(
                new JsonObject { ["rel"] = 0, ["href"] = href, ["name"] = "self" },
                new JsonObject { ["rel"] = 2, ["href"] = href, ["name"] = "delete" },
                new JsonObject { ["rel"] = 3, ["href"] = r.Url("Efiles", "download/efiles/" + efile.Str("id")), ["name"] = efile.Str("originalFileName") }));
            view.Set("timestamp", Timestamp(efile));
            return view;
        }

        /// <summary>The stored bytes of an e-file, for the signed-in user or a holder of its download token.</summary>
        private static IResult DownloadEfile(Req r)
        {
            var efile = Found(r.S.Find("efiles", r["id"]));
            var token = r.S.Find("downloadTokens", r.Raw("token"), "token");
            var tokenOk = token != null && Same(token.Str("efileId"), efile.Str("id")) && J.Date(token.Str("expiresOn")) > DateTime.UtcNow;
            if (r.Me == null && !tokenOk) throw new ApiError(401, "A bearer token or a download token is required.");
            var file = r.S.Files["efile/" + efile.Str("id")];
            return Results.Bytes(file.Data, file.ContentType, file.FileName);
        }

        private static string Timestamp(JsonObject efile) =>
            $"/Date({new DateTimeOffset(DateTime.SpecifyKind(efile.Date("createDate") ?? DateTime.UnixEpoch, DateTimeKind.Utc)).ToUnixTimeMilliseconds()})/";

        /// <summary>Multipart "object" {description?, categoryId, accountId, locationNumber} and "attachment"; answers 200 with an empty body.</summary>
        private static IResult UploadEfile(Req r)
        {
            var form = r.Form ?? throw R.Bad("A multipart/form-data body is required");
            var meta = J.Parse(form["object"].FirstOrDefault() ?? throw R.Bad("The 'object' part is missing")) as JsonObject ?? throw R.Bad("The 'object' part must be a JSON object");
            R.Require(meta, "categoryId", "accountId", "locationNumber");
            Must(Account(r, meta.Str("accountId")), "accountId");
            Must(Location(r, meta.Str("locationNumber")), "locationNumber");
            if (!KeyRefs(r, "DocumentCategory").Any(k => k.Str("Id") == meta.Str("categoryId"))) throw R.Bad($"Unknown categoryId {meta.Str("categoryId")}");
            var file = form.Files.FirstOrDefault(f => f.Name == "attachment") ?? throw R.Bad("The 'attachment' part is missing");
            using var data = new MemoryStream();
            file.CopyTo(data);
            if (data.Length == 0) throw R.Bad("The attachment is empty");
            var id = r.S.NextNumber();
            var name = Path.GetFileName(file.FileName);
            Save(r, "efiles", new JsonObject
            {
                ["id"] = id, ["accountId"] = meta.Str("accountId"), ["originalFileName"] = name, ["Name"] = name, ["description"] = meta.Str("description") ?? name,
                ["categoryId"] = meta.Str("categoryId"), ["createDate"] = Now(), ["links"] = new JsonArray(), ["locationNumber"] = meta.Str("locationNumber"), ["uploadedBy"] = r.Me.Str("id")
            });
            r.S.Files["efile/" + id] = new StoredFile(data.ToArray(), name, file.ContentType ?? "application/octet-stream");
            return R.Empty();
        }

        // ---- the IT-help site ----

        /// <summary>The help site's RSS search feed and vote endpoint (the app's GlobalSearchService); no keys, like the public site.</summary>
        public static void MapHelp(WebApplication app, Store store)
        {
            var help = store.Settings.Get("itHelp").AsObject();
            app.MapGet(help.Str("feedPath"), (string query) =>
            {
                lock (store.Gate)
                {
                    var items = store.Set("helpArticles").Where(a => Matches(query, a.Str("title"), a.Str("description")))
                        .Select(a => new XElement("item", new XElement("title", a.Str("title")), new XElement("description", a.Str("description")),
                            new XElement("link", a.Str("link")), new XElement("guid", a.Str("id"))));
                    var rss = new XElement("rss", new XAttribute("version", "2.0"), new XElement("channel", new XElement("title", "IT help: " + query), items));
                    return Results.Text(rss.ToString(), "application/rss+xml", Encoding.UTF8);
                }
            });
            app.MapPost(help.Str("votePath"), async (HttpRequest request) =>
            {
                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                string F(string name) => form?[name].FirstOrDefault();
                if (F("action") != "ht_voting" || (F("direction") != "up" && F("direction") != "down")) return Results.BadRequest(new { message = "action=ht_voting and direction=up|down are required" });
                lock (store.Gate)
                {
                    if (store.Find("helpArticles", F("id")) == null) return Results.BadRequest(new { message = $"Unknown article {F("id")}" });
                    store.Set("helpVotes").Add(new JsonObject { ["id"] = F("id"), ["direction"] = F("direction"), ["at"] = Now() });
                    var votes = store.Set("helpVotes").Where(v => v.Str("id") == F("id")).ToList();
                    return Results.Json(new { up = votes.Count(v => v.Str("direction") == "up"), down = votes.Count(v => v.Str("direction") == "down") });
                }
            });
        }
    }
}
