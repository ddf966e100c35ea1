/*
 * Holds one value: a previous booking id, serialized as previousBookingId.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class ProductInstanceDto
    {
        [JsonProperty("previousBookingId")]
        public string PreviousBookingId { get; set; }
    }
}
