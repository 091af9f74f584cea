// Stand-in for Unity IAP (billing): a store that lists the game's products at the prices of its own
// catalogue and owns none; a purchase fails as unpaid unless a test marked the product owned.
// Answers come on the next engine step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IPurchasingModule
    {
    }

    /// <summary>
    /// Has no members in this stub, while Unity's IExtensionProvider offers GetExtension&lt;T&gt;()
    /// for store-specific extensions.
    /// </summary>
    public interface IExtensionProvider
    {
    }

    /// <summary>
    /// Lacks the ConfirmPendingPurchase and FetchAdditionalProducts members of Unity's
    /// IStoreController.
    /// </summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<string> ProductIds = new List<string>();

        /// <summary>
        /// The modules passed in are ignored here, unlike Unity IAP, which builds the store from
        /// them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        /// <summary>
        /// The product type argument is ignored and only the id is kept, whereas Unity IAP records
        /// the type in each product definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ProductIds.Add(id);
            return this;
        }
    }

    public sealed class ProductCollection
    {
        private readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<Product> products)
        {
            foreach (var product in products)
            {
                this.products[product.definition.id] = product;
            }
        }

        public Product WithID(string id) => products.TryGetValue(id, out var product) ? product : null;
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        // Prices in USD as the store console lists the products; a product it does not price costs 0.
        private static readonly Dictionary<string, decimal> catalogue = new Dictionary<string, decimal>
        {
            ["car_01"] = 0.99m, ["car_02"] = 1.49m, ["car_03"] = 1.99m, ["car_04"] = 2.49m, ["car_05"] = 2.99m,
            ["car_06"] = 3.49m, ["car_07"] = 3.99m, ["car_08"] = 4.49m, ["car_09"] = 4.99m, ["car_010"] = 5.49m,
            ["car_011"] = 5.99m, ["car_012"] = 6.49m, ["car_013"] = 6.99m
        };
        private static readonly HashSet<string> owned = new HashSet<string>();

        static UnityPurchasing()
        {
            EngineLoop.Resetting += owned.Clear;
        }

        /// <summary>On the next step, OnInitialized with a controller that knows every product the builder names.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, new ProductCollection(
                builder.ProductIds.Select(id => new Product(id, catalogue.TryGetValue(id, out var price) ? price : 0m))));
            EngineLoop.RunNextStep(() => listener.OnInitialized(controller, controller));
        }

        /// <summary>Stand-in only: a test marks a product owned (bought and paid).</summary>
        internal static void MarkOwned(string id) => owned.Add(id);

        internal static bool IsOwned(string id) => owned.Contains(id);

        private sealed class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            /// <summary>On the next step: ProcessPurchase for a product marked owned, else OnPurchaseFailed.</summary>
            public void InitiatePurchase(string productId)
            {
                EngineLoop.RunNextStep(() =>
                {
                    var product = products.WithID(productId);
                    if (product == null)
                    {
                        listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    }
                    else if (product.hasReceipt)
                    {
                        product.transactionID = Guid.NewGuid().ToString("N");
                        // The returned PurchaseProcessingResult is ignored here; in Unity IAP,
                        // Pending keeps the transaction open until ConfirmPendingPurchase is
                        // called.
                        listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                    else
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    }
                });
            }
        }
    }
}
