/*
 * Currency whose code is the one given, or the name of CurrencyCode.USD when that is null or
 * empty.
 */
namespace Common.Economics
{
    public sealed class RealMoneyCurrency : Currency
    {
        public RealMoneyCurrency(float initValue, string currencyCode) : base(initValue)
        {
            this.currencyCode = string.IsNullOrEmpty(currencyCode) ? CurrencyCode.USD.ToString() : currencyCode;
        }
    }
}
