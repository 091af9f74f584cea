namespace Common.Economics
{
    public enum CurrencyCode
    {
        /// <summary>
        /// Soft currency, earned in game.
        /// </summary>
        SC,
        USD
    }
}
