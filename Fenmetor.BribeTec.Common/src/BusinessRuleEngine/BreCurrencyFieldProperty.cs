/*
 * Decimal field property that also carries a currency and a decimal count. It uses them to render
 * the current, minimum and maximum values as currency strings, and each formatted getter returns
 * null while its value is unset.
 */
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreCurrencyFieldProperty : BreDecimalFieldProperty
    {
        /// <summary>
        /// Currency and NumberOfDecimals are assigned after the base constructor has already run
        /// Init, so Init overrides cannot rely on them.
        /// </summary>
        public BreCurrencyFieldProperty(BrePropertyDto dto, Data.Service.Currency currency, int numberOfDecimals) : base(dto)
        {
            Currency = currency;
            NumberOfDecimals = numberOfDecimals;
        }

        public Data.Service.Currency Currency { get; }
        public int NumberOfDecimals { get; }

        public string CurrencyFormattedCurrentValue => CurrentValue.HasValue 
            ? Currency.FormatValue(CurrentValue.Value, NumberOfDecimals) 
            : null;

        public string CurrencyFormattedMinValue => MinValue.HasValue
                    ? Currency.FormatValue(MinValue.Value, NumberOfDecimals)
                    : null;

        public string CurrencyFormattedMaxValue => MaxValue.HasValue
                    ? Currency.FormatValue(MaxValue.Value, NumberOfDecimals)
                    : null;
    }
}
