/*
 * Event payload holding the signed-in user's email and whether login used the local cache.
 */
namespace Fenmetor.BribeTec.Common.Common
{
    public class AuthenticatedEvent
    {
        public string UserEmail { get; set; }
        public bool IsLocalCacheLogin { get; set; }

        public static string EventName => "AuthenticateEvent";
    }
}
