namespace Fenmetor.BribeTec.Common.Data
{
    using Newtonsoft.Json;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Employee details.
    /// </summary>
    public class EmployeeDetails
    {
        /// <summary>
        /// The identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey]
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Employee name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("FullName")]
        public string Name { get; set; }

        /// <summary>
        /// The first name.
        /// </summary>
        /// <value>The first name.</value>
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// The last name.
        /// </summary>
        /// <value>The last name.</value>
        [JsonProperty("lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// The JobTitle.
        /// </summary>
        /// <value>The position.</value>
        [JsonProperty("JobTitle")]
        public string Position { get; set; }

        /// <summary>
        /// Gets or sets the hr job description.
        /// </summary>
        /// <value>The hr job description.</value>
        [JsonProperty("hrJobDescription")]
        public string HrJobDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// The role.
        /// </summary>
        /// <value>The role.</value>
        [JsonIgnore]
        public string Role { get; set; }

        /// <summary>
        /// The manager identifier.
        /// </summary>
        /// <value>The manager identifier.</value>
        [JsonProperty("ManagerId")]
        public string ManagerId { get; set; }

        /// <summary>
        /// The identifier of employee's Centre.
        /// </summary>
        /// <value>The Centre identifier.</value>
        [JsonProperty("HomeLocationNumber")]
        public string HomeCentreId { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        [JsonIgnore]
        public string Image { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        [OneToOne]
        [JsonProperty("address")]
        public Address Address { get; set; }

        /// <summary>
        /// Gets or sets the service role.
        /// </summary>
        /// <value>The service role.</value>
        [JsonProperty("serviceRole")]
        public string ServiceRole { get; set; }
    }
}
