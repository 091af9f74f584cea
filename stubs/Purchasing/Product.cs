// Stand-in for Unity IAP (billing): a store product; it has a receipt once owned.
namespace UnityEngine.Purchasing
{
    public sealed class Product
    {
        internal Product(string id, decimal price)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(price);
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool hasReceipt => UnityPurchasing.IsOwned(definition.id);
        public string transactionID { get; internal set; }
    }

    public sealed class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; }

        public string id { get; }
        public string storeSpecificId => id;
    }

    public sealed class ProductMetadata
    {
        internal ProductMetadata(decimal price) { localizedPrice = price; }

        public decimal localizedPrice { get; }
        /// <summary>
        /// This is always USD here, whereas Unity IAP reports the store's currency code.
        /// </summary>
        public string isoCurrencyCode => "USD";
    }
}
