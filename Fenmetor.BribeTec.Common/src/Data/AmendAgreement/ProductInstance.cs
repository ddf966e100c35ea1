/*
 * Keeps only PreviousBookingId from a ProductInstanceDto. FromDto returns null for a null source,
 * and OrderActivity.FromDto passes that on as a null list entry.
 */
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class ProductInstance
    {
        public string PreviousBookingId { get; set; }

        public static ProductInstance FromDto(ProductInstanceDto source)
        {
            if(source == null)
            {
                return null;
            }

            var data = new ProductInstance()
            {
                PreviousBookingId = source.PreviousBookingId
            };

            return data;
        }
    }
}
