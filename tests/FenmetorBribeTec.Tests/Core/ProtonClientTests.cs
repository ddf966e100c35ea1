/*
 * Drives ProtonClient against a local loopback HTTP server that replays queued replies in order
 * and records each request. The tests then check the exact URL, headers and body the client sent.
 * The first test pages through a list with one shared Continuation, so the second request depends
 * on the first reply's header. The second test checks a client with no version and the error
 * raised when a multipart upload fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Core
{
    public class ProtonClientTests
    {
        [Fact]
        public async Task ListReadSendsQueryModePagingAndVersionHeadersAndKeepsTheNextToken()
        {
            using var server = new LoopbackHttp();
            // Replies are used in order. The first carries a next-page token in its header and the
            // second does not, and that is what clears the token after the second call.
            server.Reply(200, "[{\"id\":\"A1\",\"description\":\"First\"}]", new Dictionary<string, string> { { "x-foundation-continuation", "page-2" } });
            server.Reply(200, "[]");
            var client = new ProtonClient(server.BaseUrl, "attendance", "sub-key", "user-1", TimeSpan.FromSeconds(5), "token-1", "2");
            var query = new Query();
            query["employeeId"] = "E 7";
            // An empty value is expected to be dropped, so no status pair appears in the asserted
            // URL.
            query["status"] = string.Empty;
            // The page size 20 becomes pageSize=20 in the URL. The starting token page-1 goes out
            // as a header, not in the query.
            var continuation = new Continuation(20) { Token = "page-1" };

            var first = await client.GetListAsync<PublicKeyValuePair>("async/absences", query, RequestMode.Extended, continuation);
            // This call passes no query and no mode, yet the same Continuation object carries
            // page-2 from the first reply into this request.
            var second = await client.GetListAsync<PublicKeyValuePair>("async/absences", null, null, continuation);

            Assert.Equal("First", first.Single().Description);
            Assert.Empty(second);
            var request = server.Requests[0];
            // The space in E 7 is percent-encoded as %20, and the version argument 2 appears as
            // the v2 path segment.
            Assert.Equal("/attendance/api/v2/async/absences?query.employeeId=E%207&mode=Extended&pageSize=20", request.Url);
            Assert.Equal("page-1", request.Headers["x-foundation-continuation"]);
            Assert.Equal("3", request.Headers["TeamHub-Version"]);
            Assert.Equal("Bearer token-1", request.Headers["Authorization"]);
            Assert.Equal("sub-key", request.Headers["Ocp-Apim-Subscription-Key"]);
            Assert.Equal("page-2", server.Requests[1].Headers["x-foundation-continuation"]);
            // Token is null because the second reply had no continuation header, which is how a
            // caller can tell that paging has ended.
            Assert.Null(continuation.Token);
        }

        [Fact]
        public async Task UnversionedClientOmitsTheVersionSegmentAndAFailedUploadThrowsTheServiceMessage()
        {
            using var server = new LoopbackHttp();
            server.Reply(400, "{\"message\":\"Attachment too large\"}");
            // With an empty token and a null version, the URL must lack the api/v segment and the
            // request must carry no Authorization header.
            var client = new ProtonClient(server.BaseUrl, "operations", "sub-key", "user-1", TimeSpan.FromSeconds(5), string.Empty, null);

            var error = await Assert.ThrowsAsync<ProtonClientException>(() => client.PostFilesAsync<string>("servicerequests/crm",
                new List<object> { new { subject = "Heating" }, new FileModel { FileName = "a.txt", ContentType = "text/plain", Base64Content = Convert.ToBase64String(new byte[] { 65 }) } }));

            Assert.Contains("Attachment too large", error.Message);
            var request = server.Requests.Single();
            Assert.Equal("/operations/servicerequests/crm", request.Url);
            Assert.Null(request.Headers["Authorization"]);
            // The body is multipart: the file goes in a part named attachment and the anonymous
            // object is sent serialized as JSON.
            Assert.Contains("name=attachment", request.Body);
            Assert.Contains("{\"subject\":\"Heating\"}", request.Body);
        }
    }
}
