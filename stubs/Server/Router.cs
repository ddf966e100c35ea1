// Stand-in for the app's backend and sign-in service: the request model, the route table and the
// answers every route shares (lists with x-foundation-continuation paging, 404 with an empty body,
// 400 with a message, JobStatus for asynchronous writes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    /// <summary>Bearer: a token the sign-in stand-in issued. SubscriptionKey: the key only. Open: neither (the handler checks).</summary>
    public enum Access { Bearer, SubscriptionKey, Open }

    public delegate IResult Handler(Req r);

    public sealed class Route
    {
        public string Api, Verb;
        public string[] Segments;
        public Handler Handler;
        public Access Access;
        public int Literals => Segments.Count(s => !s.StartsWith("{", StringComparison.Ordinal));

        /// <summary>Matches the resource segments; "{x}" takes one segment, "{*x}" the rest.</summary>
        public Dictionary<string, string> Match(string verb, string[] resource)
        {
            if (!string.Equals(verb, Verb, StringComparison.OrdinalIgnoreCase)) return null;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < Segments.Length; i++)
            {
                var s = Segments[i];
                if (s.StartsWith("{*", StringComparison.Ordinal))
                {
                    if (i >= resource.Length) return null;
                    values[s.Trim('{', '}', '*')] = string.Join("/", resource.Skip(i));
                    return values;
                }

                if (i >= resource.Length) return null;
                if (s.StartsWith("{", StringComparison.Ordinal)) values[s.Trim('{', '}')] = Uri.UnescapeDataString(resource[i]);
                else if (!string.Equals(s, resource[i], StringComparison.OrdinalIgnoreCase)) return null;
            }

            return resource.Length == Segments.Length ? values : null;
        }
    }

    /// <summary>A failed request: the dispatcher answers it with the status and a {"message"} body.</summary>
    public sealed class ApiError : Exception
    {
        public int Status { get; }

        /// <summary>The message for the body; null answers with an empty body.</summary>
        public string Text { get; }

        public ApiError(int status, string message) : base(message ?? "status " + status)
        {
            Status = status;
            Text = message;
        }
    }

    public sealed class Req
    {
        public HttpContext Http;
        public Store S;
        public string Api;
        public Dictionary<string, string> P;
        public JsonNode Body;
        public IFormCollection Form;

        /// <summary>The signed-in employee (internalUsers record), on bearer routes.</summary>
        public JsonObject Me;

        public string this[string routeValue] => P.TryGetValue(routeValue, out var v) ? v : null;

        /// <summary>A filter the client sent as query.name (or q.name); null when absent or empty. Query keys ignore case.</summary>
        public string Q(string name) => Raw("query." + name) ?? Raw("q." + name);

        /// <summary>A filter as a comma list ("any of").</summary>
        public List<string> QList(string name) => Q(name)?.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();

        public bool? QBool(string name) => Q(name) is string s ? string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) : null;

        public DateTime? QDate(string name) => J.Date(Q(name));

        /// <summary>A plain query parameter (pageSize, page, email, Id ...), the first non-empty of repeated ones.</summary>
        public string Raw(string name) => Http.Request.Query[name].FirstOrDefault(x => !string.IsNullOrEmpty(x));

        public JsonObject BodyObj => Body as JsonObject ?? throw new ApiError(400, "A JSON object body is required");

        public string Header(string name) => Http.Request.Headers[name].FirstOrDefault();

        public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}";

        /// <summary>The public address of a resource of an API, the way the client composes it.</summary>
        public string Url(string api, string resource)
        {
            var def = S.Settings.Get("apis").AsObject().Get(api)?.AsObject();
            var version = def?.Str("version");
            return $"{BaseUrl}/{def?.Str("endpoint")}/{(version == null ? "" : "api/v" + version + "/")}{resource}";
        }
    }

    /// <summary>Answers shared by the routes.</summary>
    public static class R
    {
        public const string ContinuationHeader = "x-foundation-continuation";

        public static IResult Ok(JsonNode node) => Results.Content(J.Text(node), "application/json");

        public static IResult Ok(JsonObject entity) => Ok((JsonNode)entity?.Clone());

        public static IResult NotFound() => Results.StatusCode(404);

        public static IResult Empty() => Results.Ok();

        public static ApiError Bad(string message) => new ApiError(400, message);

        public static ApiError Conflict(string message) => new ApiError(409, message);

        /// <summary>The entity, or 404 with an empty body.</summary>
        public static IResult OkOr404(JsonObject entity) => entity == null ? NotFound() : Ok(entity);

        /// <summary>
        /// A list, paged when the request asks for pages: the page size from pageSize, pageDepth or
        /// query.pageSize (or the arguments, for bodies), the page from the continuation token, else
        /// page/query.page, else 1. The continuation header is set only when another page exists.
        /// </summary>
        public static IResult List(Req r, IEnumerable<JsonObject> items, int? pageSize = null, int? page = null) =>
            Ok(J.Array(Slice(r, items.ToList(), pageSize, page)));

        /// <summary>The page of the list the request asks for (all of it when no page size is given); sets the continuation header when more follow.</summary>
        public static List<T> Slice<T>(Req r, List<T> all, int? pageSize = null, int? page = null)
        {
            var size = pageSize ?? ParseInt(r.Raw("pageSize")) ?? ParseInt(r.Raw("pageDepth")) ?? ParseInt(r.Q("pageSize")) ?? 0;
            if (size <= 0) return all;
            var number = TokenPage(r.Header(ContinuationHeader)) ?? page ?? ParseInt(r.Raw("page")) ?? ParseInt(r.Q("page")) ?? 1;
            var skip = Math.Max(0, number - 1) * size;
            if (skip + size < all.Count) r.Http.Response.Headers[ContinuationHeader] = "page-" + (number + 1).ToString(CultureInfo.InvariantCulture);
            return all.Skip(skip).Take(size).ToList();
        }

        public static int? ParseInt(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;

        private static int? TokenPage(string token) =>
            token != null && token.StartsWith("page-", StringComparison.Ordinal) ? ParseInt(token.Substring(5)) : null;

        /// <summary>
        /// Records a job and answers it: {jobId, timestamp, status, correlatedEntityId, messages, result}.
        /// GET .../jobs/{jobId} answers the same object afterwards.
        /// </summary>
        public static IResult Job(Req r, string correlatedEntityId, JsonNode result = null, string status = "Completed", params string[] messages)
        {
            var job = new JsonObject
            {
                ["jobId"] = Guid.NewGuid().ToString(),
                ["timestamp"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                ["messageBody"] = null,
                ["correlatedEntityId"] = correlatedEntityId,
                ["status"] = status,
                ["messages"] = J.Array(messages),
                ["result"] = result?.DeepClone()
            };
            r.S.Jobs[job.Str("jobId")] = job;
            return Ok(job);
        }

        /// <summary>A job that did not complete: the request was understood but the store refuses it.</summary>
        public static IResult Failed(Req r, string correlatedEntityId, string message) => Job(r, correlatedEntityId, null, "Failed", message);

        /// <summary>Throws 400 unless each named field (dotted paths allowed) has a value.</summary>
        public static void Require(JsonObject body, params string[] fields)
        {
            var missing = fields.Where(f => J.IsNull(body.Path(f)) || (J.Str(body.Path(f)) is string s && s.Trim().Length == 0)).ToList();
            if (missing.Count > 0) throw Bad("Missing required field(s): " + string.Join(", ", missing));
        }
    }
}
