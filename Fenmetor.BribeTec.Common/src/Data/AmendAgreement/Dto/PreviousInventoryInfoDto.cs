/*
 * Earlier inventory details for an order. Every field is nullable, so a missing value stays null
 * instead of 0, unlike the int previous* fields on InventoryInstanceDto.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class PreviousInventoryInfoDto
    {
        [JsonProperty("capacity")]
        public int? Capacity { get; set; }
        [JsonProperty("saleId")]
        public int? SaleId { get; set; }
        [JsonProperty("inventorySaleId")]
        public int? InventorySaleId { get; set; }
        [JsonProperty("inventoryUsageId")]
        public int? InventoryUsageId { get; set; }
        [JsonProperty("inventoryUsageVersion")]
        public int? InventoryUsageVersion { get; set; }
    }
}
