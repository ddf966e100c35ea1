/*
 * Extends Context with an optional price; FormattedPrice formats it with Currency and
 * NumberOfDigits, formatting zero when no price is set.
 */
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data
{
    public class BookingContext : Context
    {
        public decimal? Price { get; set; }

        public string FormattedPrice => Price.HasValue ? CurrencyExtensions.FormatValue(Currency, (decimal)Price, NumberOfDigits) : CurrencyExtensions.FormatValue(Currency, decimal.Zero, NumberOfDigits);

        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }
    }
}
