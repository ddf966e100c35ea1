/*
 * Holds a user's id, names, email address and active flag as plain settable values.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class SelectUserItem
    {
        public string Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public bool IsActive { get; set; }
    }
}
