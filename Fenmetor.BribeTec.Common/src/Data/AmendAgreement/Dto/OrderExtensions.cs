/*
 * Adds or updates one key/value entry in an order's ExtendedData, creating the list on first use.
 */
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public static class OrderExtensions
    {
        public static void AddUpdateExtendedData(this OrderDto order, string key, string value)
        {
            // Runs before the key and value check, so even an ignored call leaves ExtendedData
            // non-null.
            if (order.ExtendedData == null)
            {
                order.ExtendedData = new List<ExtendedData>();
            }

            if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return;
            }

            // Only the first entry whose key is exactly equal gets the new value.
            var existingProperty = order.ExtendedData.FirstOrDefault(x => x.Key == key);
            if (existingProperty != null)
            {
                existingProperty.Value = value;
            }
            else
            {
                order.ExtendedData.Add(new ExtendedData { Key = key, Value = value });
            }
        }
    }
}
