/*
 * Currency whose code is set to the name of CurrencyCode.SC.
 */
namespace Common.Economics
{
    public sealed class SoftCurrency : Currency
    {
        public SoftCurrency(float initValue) : base(initValue)
        {
            currencyCode = CurrencyCode.SC.ToString();
        }
    }
}
