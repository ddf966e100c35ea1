/*
 * Holds the join table behind the two-way ops-centre links between locations, along with small
 * data types for emails, location options and key/value pairs. Only LocationOps and
 * LocationOptions carry SQLite keys.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
    public class LocationOps
    {
        /// <summary>
        /// Auto-numbered so that each centre and ops-centre pair gets its own row.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public string CentreId { get; set; }
        public string OpsCentreId { get; set; }
    }
	public class EmailAddress
	{
        public string Email { get; set; }

        [JsonProperty("locationEmailTypeId")]
        public int EmailType { get; set; }
    }
    public class LocationOptions
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool WebBookable { get; set; }

        public bool IsHccEnabled { get; set; }

        /// <summary>
        /// These JSON names keep the upper-case abbreviations while the properties use mixed case.
        /// </summary>
        [JsonProperty("IsCPAEnabled")]
        public bool IsCpaEnabled { get; set; }

        [JsonProperty("IsSOAEnabled")]
        public bool IsSoaEnabled { get; set; }

        public bool StatementBalancePaymentEnabled { get; set; }

        public bool ShortStayApiPaymentCardMandatory { get; set; }
    }
    public class ExtendedData
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
