/*
 * Converts an OrderActivityDto into the domain OrderActivity, mapping its product instances one by
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class OrderActivity
    {
        public string DisplayMessage { get; set; }
        public IEnumerable<ProductInstance> ProductInstances { get; set; }
        public DateTime CreateDate { get; set; }

        public static OrderActivity FromDto(OrderActivityDto source)
        {
            if (source == null)
            {
                return null;
            }

            // The ?. keeps ProductInstances null when the dto has none. Otherwise each item goes
            // through ProductInstance.FromDto and ToList builds the list at once, so a null item
            // in the source becomes a null entry.
            var data = new OrderActivity
            {
                DisplayMessage = source.DisplayMessage,
                ProductInstances = source.ProductInstances?.Select(ProductInstance.FromDto).ToList(),
                CreateDate = source.CreateDate
            };

            return data;
        }

    }
}
