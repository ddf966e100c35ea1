/*
 * Item kinds: one-off service, recurring service, and long-term office inventory.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum ItemType
    {
        ServiceOneOff,
        ServiceRecurring,
        InventoryLongTermOffice,
    }
}
