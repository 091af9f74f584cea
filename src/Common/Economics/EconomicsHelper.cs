/*
 * Builds a currency from a code name: SC gives SoftCurrency, and any other code gives
 * RealMoneyCurrency with an empty code, which becomes USD.
 */
namespace Common.Economics
{
    public sealed class EconomicsHelper
    {
        public EconomicsHelper()
        {

        }

        public static ICurrency CreateCurrency(string currencyCode, int initValue)
        {
            if (currencyCode == CurrencyCode.SC.ToString())
                return new SoftCurrency(initValue);
            else
                return new RealMoneyCurrency(initValue, string.Empty);
        }
    }
}
