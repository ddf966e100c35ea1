/*
 * JSON form of three flags (internal, external and print), converted by OsaConfiguration.FromDto.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class OsaConfigurationDto
    {
        [JsonProperty("internal")]
        public bool Internal { get; set; }
        [JsonProperty("external")]
        public bool External { get; set; }
        [JsonProperty("print")]
        public bool Print { get; set; }
    }
}
