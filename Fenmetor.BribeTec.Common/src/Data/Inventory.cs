/*
 * Turns an inventory DTO into an Inventory whose SupportedProducts maps product descriptions to
 * product type ids, keeping only configurations not blocked by the DTO's allocations. The two
 * FromDto overloads differ only in which allocations block a configuration: the first ignores
 * dates and reasons, while the second considers a date range and allocation types. Both remove
 * duplicate descriptions with InventoryConfigurationComparer before building the dictionary. Both
 * copy the full Configurations list unfiltered and leave Allocations unset.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using Service;

    public class Inventory
    {
        public string InventoryId { get; set; }

        public string InventoryName { get; set; }

        public Dictionary<string, int> SupportedProducts { get; set; }

        public List<InventoryAllocation> Allocations { get; set; }

        public List<InventoryConfiguration> Configurations { get; set; }

        public static Inventory FromDto(InventoryDto inventoryDto)
        {
            if (inventoryDto == null)
            {
                return null;
            }

            // A configuration is dropped when any allocation's ProductFlags contains the flag for
            // that configuration's product type, whatever its dates or reason.
            var availableConfigurations = inventoryDto.Configurations
                .Where(c => !inventoryDto.Allocations
                    .Any(a => a.ProductFlags.HasFlag(((ProductType)c.ProductTypeId).ToFlag())));

            // Distinct by description comes first because ToDictionary throws on a repeated key;
            // with duplicates, the first configuration's type id is kept.
            var supportedProducts = availableConfigurations
                .Distinct(new InventoryConfigurationComparer())
                .ToDictionary(x => x.ProductDescription, x => x.ProductTypeId);

            var inventory = new Inventory
            {
                InventoryId = inventoryDto.Id,
                InventoryName = inventoryDto.Description,
                SupportedProducts = supportedProducts,
                Configurations = inventoryDto.Configurations
            };

            return inventory;
        }

        public static Inventory FromDto(InventoryDto inventoryDto, System.DateTime from, System.DateTime to)
        {
            if (inventoryDto == null)
            {
                return null;
            }

            // Allocations whose Reason is exactly "Booked" never block a configuration in this
            // overload.
            var allocations = inventoryDto.Allocations.Where(a => a.Reason != "Booked");

            // A configuration is dropped if a remaining allocation has UnavailableEntityTypeId 2,
            // covers its product flag, starts on or before from and ends on or after to, or if any
            // remaining allocation has UnavailableEntityTypeId 1, which blocks every configuration
            // and leaves SupportedProducts empty.
            var availableConfigurations = inventoryDto.Configurations
                .Where(c => !allocations.Any(a => (a.ProductFlags.HasFlag(((ProductType)c.ProductTypeId).ToFlag()) && a.StartDate <= from && a.EndDate >= to && a.UnavailableEntityTypeId == 2) || a.UnavailableEntityTypeId == 1));

            var supportedProducts = availableConfigurations
                .Distinct(new InventoryConfigurationComparer())
                .ToDictionary(x => x.ProductDescription, x => x.ProductTypeId);

            var inventory = new Inventory
            {
                InventoryId = inventoryDto.Id,
                InventoryName = inventoryDto.Description,
                SupportedProducts = supportedProducts,
                Configurations = inventoryDto.Configurations
            };

            return inventory;
        }
    }

    /// <summary>
    /// Equality by ProductDescription alone; GetHashCode returns 0 for every object, so hash-based
    /// callers such as Distinct must compare each pair through Equals.
    /// </summary>
    public class InventoryConfigurationComparer : IEqualityComparer<InventoryConfiguration>
    {
        public bool Equals(InventoryConfiguration x, InventoryConfiguration y)
        {
            return x.ProductDescription == y.ProductDescription;
        }
        public int GetHashCode(InventoryConfiguration obj)
        {
            return 0;
        }
    }
}
