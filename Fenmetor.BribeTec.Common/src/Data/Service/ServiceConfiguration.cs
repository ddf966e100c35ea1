/*
 * Settings for one product type: its delivery type, whether it is mandatory, and whether staff
 * apps show it.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ServiceConfiguration
    {
        public int ProductTypeId { get; set; }

        public int ServiceDeliveryTypeId { get; set; }

        public bool IsMandatory { get; set; }

        public bool ShowInStaffApps { get; set; }
    }
}
