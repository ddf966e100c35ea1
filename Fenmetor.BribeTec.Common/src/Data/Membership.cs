/*
 * Models for membership data: Membership is a SQLite row built from MembershipDto,
 * MembershipDetailsNavigationParameter passes memberships with an account context, and
 * MembershipRegion and MembershipType are JSON-mapped lookup rows keyed by integer id.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using SQLite;
    using Service;

    public class Membership
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string MembershipNumber { get; set; }

        public DateTime? ValidFromDate { get; set; }

        public DateTime? ExpireDate { get; set; }

        public string Location { get; set; }

        public string Region { get; set; }

        public int Allowance { get; set; }

        public int RemainingVisits { get; set; }

        public int MembershipTypeId { get; set; }
       
        public string MembershipType { get; set; }

        /// <summary>
        /// Returns null for a null DTO; otherwise copies the listed fields and leaves the rest at
        /// defaults.
        /// </summary>
        public static Membership FromDto(MembershipDto membershipDto)
        {
            if (membershipDto == null)
            {
                return null;
            }

            // The DTO's Id goes to MembershipNumber, so the Id primary key stays null, and
            // Allowance and RemainingVisits stay 0. A null MembershipType yields a null type name.
            var membership = new Membership
            {
                MembershipNumber = membershipDto.Id,
                ValidFromDate = membershipDto.ValidFromDate,
                ExpireDate = membershipDto.ExpiryDate,
                Region = membershipDto.Region,
                MembershipType = membershipDto.MembershipType?.Name,
                Location = membershipDto.Location,
                MembershipTypeId = membershipDto.MembershipTypeId,
            };

            return membership;
        }
    }

    /// <summary>
    /// Bundles the memberships to show with the account navigation context they belong to.
    /// </summary>
    public class MembershipDetailsNavigationParameter
    {
        public IEnumerable<Membership> Memberships { get; set; }
        public ContextNavigationItem AccountContext { get; set; }
    }

    public class MembershipRegion
    {
        [PrimaryKey]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("showCountry")]
        public bool ShowCountry { get; set; }
    }

    public class MembershipType
    {
        [PrimaryKey]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
