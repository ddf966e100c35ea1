/*
 * Checks two building blocks of requests. Query has an indexer that keeps one value per key and
 * turns its entries into prefixed query pairs. ReferenceTranslator fills a DTO's reference fields
 * from the list the API service returns for a reference type. The API service here is a fake that
 * counts calls by method name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Core
{
    public class QueryAndReferenceTests
    {
        [Fact]
        public void QueryKeepsOneValuePerKeyNamesEnumKeysByDescriptionAndDropsEmptyPairs()
        {
            var query = new Query();
            query["locationNumber"] = "101";
            // The second write to the same key replaces the first, so only 102 is sent.
            query["locationNumber"] = "102";
            query[LocationSearchField.City] = "Leeds";
            query["searchText"] = string.Empty;

            // Reading a key that was never set gives an empty string rather than null or an
            // exception.
            Assert.Equal(string.Empty, query["missing"]);
            // The empty searchText entry still counts here, making three entries, but ToQueryPairs
            // leaves it out and gives each remaining key the query. prefix.
            Assert.Equal(3, query.ToList().Count);
            Assert.Equal(new[] { "query.locationNumber=102", $"query.{LocationSearchField.City.GetDescription()}=Leeds" },
                query.ToQueryPairs().Select(pair => $"{pair.Key}={pair.Value}"));
        }

        [Fact]
        public async Task ReferenceTranslatorFillsPairsFromIdsAndIdsFromDescriptionsAndAsksOncePerKeyType()
        {
            var statuses = new List<PublicKeyValuePair>
            {
                new PublicKeyValuePair { Id = "10020", Description = "Provisional" },
                new PublicKeyValuePair { Id = "10030", Description = "Checked in" }
            };
            var (api, fake) = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                { "GetReferenceValues", args => Task.FromResult<IEnumerable<PublicKeyValuePair>>((string)args[0] == "SaleStatus" ? statuses : new List<PublicKeyValuePair>()) }
            });
            var translator = new ReferenceTranslator(api);
            var byId = new BookingDto { SaleStatus = "10030" };
            // This DTO has only the description, so the translator must find the id by matching it
            // against the list.
            var byDescription = new BookingDto { SaleStatusType = new PublicKeyValuePair { Description = "Provisional" } };

            await translator.TranslateReferences(byId);
            await translator.TranslateReferences(byDescription);

            Assert.Equal("Checked in", byId.SaleStatusType.Description);
            Assert.Equal("10020", byDescription.SaleStatus);
            // The pair is replaced by the very instance from the service's list, not by an equal
            // copy.
            Assert.Same(statuses[0], byDescription.SaleStatusType);
            // Counts the GetReferenceValues calls made across both translations together.
            Assert.Equal(3, fake.Calls["GetReferenceValues"]);
        }
    }
}
