/*
 * Full staff user record as read from JSON. It carries contact details, HR and organisational
 * attributes, manager, start date and service role. Most property names follow the JSON keys, with
 * a few renamed. InternalUser.FromDto keeps only a handful of these values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class InternalUserDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("additionalPhones")]
        public IEnumerable<Phone> AdditionalPhones { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        /// <summary>
        /// Bound to the JSON key businessCardTitleid, although the property is named
        /// BusinessCardTitle.
        /// </summary>
        [JsonProperty("businessCardTitleid")]
        public string BusinessCardTitle { get; set; }

        [JsonProperty("departmentId")]
        public string DepartmentId { get; set; }

        [JsonProperty("email")]
        public Email Email { get; set; }

        /// <summary>
        /// A non-nullable int, so an absent key leaves 0.
        /// </summary>
        [JsonProperty("employeeTypeId")]
        public int EmployeeTypeId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        [JsonProperty("hrCompany")]
        public string HrCompany { get; set; }

        [JsonProperty("homeLocationNumber")]
        public string HomeLocationNumber { get; set; }

        [JsonProperty("officeName")]
        public string OfficeName { get; set; }

        /// <summary>
        /// Copied into InternalUser.IsActive. An absent key leaves false.
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("hrStatus")]
        public string HrStatus { get; set; }

        [JsonProperty("jobFamily")]
        public string JobFamily { get; set; }

        [JsonProperty("jobTitle")]
        public string JobTitle { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("managerId")]
        public string ManagerId { get; set; }

        [JsonProperty("phone")]
        public Phone Phone { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an absent key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("upn")]
        public string Upn { get; set; }

        [JsonProperty("costCenter")]
        public string CostCenter { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("serviceRole")]
        public string ServiceRole { get; set; }

        [JsonProperty("hrJobDescription")]
        public string HrJobDescription { get; set; }
    }
}
