/*
 * Names location fields as enum members numbered from zero by position, so LocationNumber is 0 and
 * Address is 14.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Implicit numbering; order defines the values.
    /// </summary>
    public enum LocationSearchField
    {
        LocationNumber,
        Name,
        Street1,
        Street2,
        Street3,
        ZIPCode,
        City,
        CountryISOCode,
        AddressLine,
        AnalyticsCode,
        Email,
        LocationName,
        Manager,
        TelephoneNumber,
        /// <summary>
        /// A new member added below this one takes 15; inserting higher renumbers every later
        /// field.
        /// </summary>
        Address,
    }
}
