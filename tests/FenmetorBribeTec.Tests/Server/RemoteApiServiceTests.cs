using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data.Service;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Server
{
    public class RemoteApiServiceTests
    {
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        [Fact]
        public async Task CompanyAndContactsAreReadAndAContactAddedByAnAsyncJobIsReadBack()
        {
            await using var backend = await StubBackend.StartAsync();
            var api = backend.CreateRemoteApi(backend.IssueToken());

            var company = await api.GetAccount(Northwind);
            var contacts = (await api.GetContactsByAcccountId(Northwind)).ToList();
            var newId = await api.AddContactToExistingAccount(Northwind,
                new Contact { FirstName = "Erin", LastName = "Walsh", Email = "erin.walsh@northwind.example" }, CancellationToken.None);
            var added = await api.GetContact(newId);

            Assert.Equal("Northwind Traders Ltd", company.Name);
            Assert.Contains(contacts, contact => contact.FirstName == "Alice");
            Assert.False(string.IsNullOrEmpty(newId));
            Assert.Equal("erin.walsh@northwind.example", added.Email);
            Assert.Contains(backend.Journal(), entry => entry.Method == "GET" && entry.Path.Contains("/jobs/") && entry.Status == 200);
            Assert.Contains((await api.GetContactsByAcccountId(Northwind)), contact => contact.Id == newId);
        }

        [Fact]
        public async Task AnUnknownTokenIsRefused()
        {
            await using var backend = await StubBackend.StartAsync();
            var api = backend.CreateRemoteApi("not-issued-here");

            var company = await api.GetAccount(Northwind);

            Assert.Null(company);
            Assert.Equal(401, backend.Journal().Single().Status);
        }
    }
}
