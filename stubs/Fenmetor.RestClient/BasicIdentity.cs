// Stand-in for Fenmetor.RestClient's BasicIdentity and its Models namespace (the maker's REST
// client library, not served here). RestService binds the sign-in service's user-info answer to
// BasicIdentity and reads UserName, GivenName and FamilyName; it imports only Fenmetor.RestClient,
// so the class lives there. RemoteApiService.CentresReferenceData.cs imports Fenmetor.RestClient.Models without using
// a type of it, so that namespace only has to exist.
namespace Fenmetor.RestClient
{
    public class BasicIdentity
    {
        public string UserName { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }
    }
}

namespace Fenmetor.RestClient.Models
{
    /// <summary>Keeps the namespace in the assembly; no caller uses a type of it.</summary>
    internal static class NamespaceMarker
    {
    }
}
