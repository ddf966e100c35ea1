using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data.Service;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// The signed-in staff member, cached as one SQLite row. The centre, country, modules and
    /// location numbers are loaded again after sign-in, so they are not stored.
    /// </summary>
    public class UserInfo
    {
        [PrimaryKey]
        public string EmployeeId { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsActive { get; set; }

        public string ManagerId { get; set; }

        public string HomeCenterId { get; set; }

        public string CountryId { get; set; }

        public string HrJobDescription { get; set; }

        public string ServiceRole { get; set; }

        public string JobTitle { get; set; }

        public bool HasFullAccess { get; set; }

        public int UserHomeLocationNumber { get; set; }

        public int UserDefaultLocationNumber { get; set; }

        [Ignore]
        public List<int> LocationNumbers { get; set; }

        [Ignore]
        public Location HomeCentre { get; set; }

        [Ignore]
        public Country Country { get; set; }

        [Ignore]
        public List<Module> AuthorizedModules { get; set; }
    }

    /// <summary>
    /// The tokens of the signed-in user, cached as one SQLite row.
    /// </summary>
    public class UserAccount
    {
        [PrimaryKey]
        public string AccessToken { get; set; }

        public string IdToken { get; set; }

        public string ExpiresIn { get; set; }

        public string TokenType { get; set; }
    }
}
