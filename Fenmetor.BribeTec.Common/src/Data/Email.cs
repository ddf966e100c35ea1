using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// A typed e-mail address as the service sends it for accounts, contacts and users, shaped like
    /// Phone. The primary address has type 1000 (EmailType.Personal).
    /// </summary>
    public class Email
    {
        [JsonProperty("emailTypeId")]
        public int EmailTypeId { get; set; }

        [JsonProperty("email")]
        public string EmailValue { get; set; }
    }
}
