/*
 * Names the parameters that business rule engine calls can take. Most members carry a Description
 * attribute holding a lowerCamelCase key, such as "productTypeId" or "locationNumber", that
 * matches JSON names used by the DTOs. Members get implicit values counting up from 0, so
 * reordering them changes their numbers.
 */
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public enum BreParameter
    {
        [Description("serviceId")]
        ServiceId,

        [Description("inventoryId")]
        InventoryId,

        [Description("productTypeId")]
        ProductTypeId,

        [Description("accountId")]
        AccountId,

        [Description("contactId")]
        ContactId,

        [Description("locationNumber")]
        LocationNumber,

        [Description("recurringTypeId")]
        RecurringTypeId,

        [Description("saleId")]
        SaleId,

        [Description("bookingId")]
        BookingId,

        [Description("invoiceLineItemIds")]
        InvoiceLineItemIds,

        [Description("startDate")]
        StartDate,

        [Description("endDate")]
        EndDate,

        [Description("ruleType")]
        RuleType,

        /// <summary>
        /// ActionId and Submission have no Description attribute, unlike every member above them.
        /// </summary>
        ActionId,

        Submission
    }
}
