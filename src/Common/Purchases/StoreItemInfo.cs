namespace Common.Purchases
{
    public sealed class StoreItemInfo
    {
        /// <summary>
        /// The store product id the item is bought by.
        /// </summary>
        public string ItemId { get; set; }
    }
}
