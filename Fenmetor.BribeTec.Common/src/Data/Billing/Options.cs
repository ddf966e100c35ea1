/*
 * Two billing flags carried by LineItemDto through its Options property.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class Options
    {
        public bool IsGrouped { get; set; }

        public bool BillInAdvance { get; set; }
    }
}
