/*
 * Identifies a chosen inventory item by id, name and product type, with equality defined over
 * those four values.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    using System;

    public class InventorySelection : IEquatable<InventorySelection>
    {
        public int InventoryId { get; set; }

        public string InventoryName { get; set; }

        public string ProductTypeDescripton { get; set; }

        public int ProductTypeId { get; set; }

        public bool Equals(InventorySelection other)
        {
            // Check whether the compared object references the same data.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A null other fails the first test, because an int compared with a null int? is
            // false, so the method returns false. The strings are compared with ==, which is
            // ordinal and case-sensitive.
            if (this.InventoryId == other?.InventoryId 
                && this.InventoryName == other?.InventoryName 
                && this.ProductTypeId == other?.ProductTypeId 
                && this.ProductTypeDescripton == other?.ProductTypeDescripton)
            {
                return true;
            }

            return false;
        }
    }
}
