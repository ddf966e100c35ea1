using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Product kinds the booking screens treat apart, named as staff call them.
    /// </summary>
    public static class ProductTypes
    {
        /// <summary>
        /// A private office booked by the day.
        /// </summary>
        public const ProductType PrivateOffice = ProductType.DayOffice;
    }
}
