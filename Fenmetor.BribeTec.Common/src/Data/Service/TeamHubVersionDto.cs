/*
 * Version notice for a user: title, message, target URL, and flags for blocking login and for a
 * new store version.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class TeamHubVersionDto
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string NavigateUrl { get; set; }

        public bool BlockUserToLogin { get; set; }

        public bool HasNewVersionAvailableOnStore { get; set; }
    }
}
