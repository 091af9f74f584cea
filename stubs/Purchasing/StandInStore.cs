// Stand-in for Unity IAP (billing): a store that knows products by id and owns none; a purchase fails
// (unpaid) unless a test marked the product owned. Answers come on the next engine step.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        private static readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        private static readonly HashSet<string> owned = new HashSet<string>();

        static StandInStore()
        {
            EngineLoop.Resetting += () =>
            {
                products.Clear();
                owned.Clear();
            };
        }

        /// <summary>Registers a product at its price in USD, as the store console lists it; a known id keeps its product.</summary>
        public static void AddProduct(string id, decimal price = 0.99m)
        {
            if (!products.ContainsKey(id))
            {
                products.Add(id, new Product(id, price));
            }
        }

        /// <summary>Answers onInitialized on the next step.</summary>
        public static void Initialize(Action onInitialized) => EngineLoop.RunNextStep(onInitialized);

        /// <summary>The product of that id, null when unknown.</summary>
        public static Product GetProduct(string id) => products.TryGetValue(id, out var product) ? product : null;

        /// <summary>On the next step: onSuccess(product, transaction id) for a product marked owned, else onFailure(reason).</summary>
        public static void Purchase(string id, Action<Product, string> onSuccess, Action<string> onFailure)
        {
            EngineLoop.RunNextStep(() =>
            {
                var product = GetProduct(id);
                if (product == null)
                {
                    onFailure("ProductUnavailable");
                }
                else if (product.hasReceipt)
                {
                    onSuccess(product, Guid.NewGuid().ToString("N"));
                }
                else
                {
                    onFailure("PaymentDeclined");
                }
            });
        }

        /// <summary>Stand-in only: a test marks a product owned (bought and paid).</summary>
        public static void MarkOwned(string id) => owned.Add(id);

        internal static bool IsOwned(string id) => owned.Contains(id);
    }
}
