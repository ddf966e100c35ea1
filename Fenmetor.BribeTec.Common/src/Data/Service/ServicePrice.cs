/*
 * Price and availability of a service at a location. Availability is worked out from two optional
 * dates, and direct-sale status from an options dictionary.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data.Service;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ServicePrice
    {
        public string LocationNumber { get; set; }
        public string Version { get; set; }
        public string ServiceId { get; set; }
        public string ServiceCatalogueId { get; set; }
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableTo { get; set; }
        /// <summary>
        /// Reads the showDirectSaleInStaff option and treats a missing key as false. Options must
        /// be set before this is read, since ContainsKey is called on it directly.
        /// </summary>
        public bool AvailableForDirectSale
        {
            get
            {
               return Options.ContainsKey("showDirectSaleInStaff") ? Options["showDirectSaleInStaff"] : false;
            }
        }

        public IList<ServiceConfiguration> ProductConfigurations { get; set; }

        public bool IsAvailable
        {
            get
            {
                // No start date means not available at all. No end date, once a start exists,
                // means available with no end.
                if (!AvailableFrom.HasValue) return false;
                if (!AvailableTo.HasValue) return true;
                // Time of day is dropped and both ends are inclusive. For example, a price from 1
                // March to 31 March is still available on 31 March.
                var currentDate = DateTime.Today.Date;
                return AvailableFrom.Value.Date <= currentDate && currentDate <= AvailableTo.Value.Date;
            }
        }
        public Dictionary<string, bool> Options { get; set; }
    }
}
