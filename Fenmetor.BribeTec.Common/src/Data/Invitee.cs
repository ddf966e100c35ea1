/*
 * JSON models for an invitation: Invitees carries a subject, a note and the invitee list, and each
 * Invitee maps its JSON fields and adds display-only properties. IsHost, FullName and DisplayName
 * are ignored by serialisation, so they exist only in the app.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class Invitees
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("invitees")]
        public List<Invitee> AllInvitees { get; set; }
    }

    public class Invitee
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public Email Email { get; set; }

        [JsonProperty("languageId")]
        public int LanguageId { get; set; }

        /// <summary>
        /// Never read from or written to JSON, so it is false after deserialisation until set in
        /// code.
        /// </summary>
        [JsonIgnore]
        public bool IsHost{ get; set; }

        [JsonIgnore]
        public string FullName
        {
            get
            {
                // A null part becomes empty text, so a missing last name gives "Ann " with a
                // trailing space.
                return $"{FirstName} {LastName}";
            }
        }

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // For a host named Ann Lee this gives "Ann Lee (Host)"; other invitees get the
                // plain full name.
                return IsHost ? FullName + " (Host)" : FullName;
            }
        }
    }
}
