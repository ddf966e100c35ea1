/*
 * Holds unit type, formatting, currency code and prices, all kept as strings.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class Pricing
    {
        public string UnitType { get; set; }

        public string Formatting { get; set; }

        public string CurrencyCode { get; set; }

        public string UnitPrice { get; set; }

        public string TotalPrice { get; set; }
    }
}
