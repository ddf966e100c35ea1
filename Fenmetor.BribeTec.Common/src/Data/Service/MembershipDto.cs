/*
 * Holds a membership record as exchanged in JSON, with its identifiers, validity dates, audit
 * fields, extended data and links mapped to camel-case keys by Newtonsoft.Json. The last four
 * properties are marked JsonIgnore, so they are never read from or written to JSON. Other code has
 * to fill them in after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class MembershipDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public Guid AccountId { get; set; }

        [JsonProperty("contactId")]
        public Guid ContactId { get; set; }

        [JsonProperty("saleId")]
        public string SaleId { get; set; }

        [JsonProperty("regionId")]
        public int RegionId { get; set; }

        [JsonProperty("membershipTypeId")]
        public int MembershipTypeId { get; set; }

        [JsonProperty("countryISOCode")]
        public string CountryIsoCode { get; set; }

        /// <summary>
        /// ExpiryDate and ValidFromDate are non-nullable DateTime values, so a payload without
        /// these keys leaves them at DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("expiryDate")]
        public DateTime ExpiryDate { get; set; }

        [JsonProperty("validFromDate")]
        public DateTime ValidFromDate { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        [JsonProperty("externalReferenceIds")]
        public List<ExternalReference> ExternalReferenceIds { get; set; }

        [JsonProperty("extendedData")]
        public List<KeyValueData> ExtendedData { get; set; }

        /// <summary>
        /// The audit dates are plain strings, unlike the validity dates, so no date parsing happens
        /// here and they keep whatever text the payload holds.
        /// </summary>
        [JsonProperty("createDate")]
        public string CreateDate { get; set; }

        [JsonProperty("deleteDate")]
        public string DeleteDate { get; set; }

        [JsonProperty("editDate")]
        public string EditDate { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("systemCaller")]
        public string SystemCaller { get; set; }

        [JsonProperty("links")]
        public Collection<Link> Links { get; set; }

        /// <summary>
        /// Location and Region are display values outside the JSON, kept beside the numeric
        /// RegionId rather than replacing it.
        /// </summary>
        [JsonIgnore]
        public string Location { get; set; }

        [JsonIgnore]
        public string Region { get; set; }

        [JsonIgnore]
        public MembershipRegion MembershipRegion { get; set; }

        [JsonIgnore]
        public MembershipType MembershipType { get; set; }
    }
}
