using System;
using Container;
using UnityEngine.Purchasing;

namespace Common.Purchases
{
    public interface IStoreManager : IContainerItem
    {
        event Action Initialized;

        bool IsInitialized { get; }

        void Init();

        bool CheckPurchased(string productId);

        /// <summary>
        /// Buys the product for real money; onPurchased gets the product id and the transaction id.
        /// </summary>
        void TryUnlock(string itemId, Action<string, string> onPurchased, Action<string> onError = null);

        /// <summary>
        /// Buys the item for soft currency.
        /// </summary>
        void TryUnlock(string itemId, float price, Action<string, string> onPurchased, Action<string> onError);

        /// <summary>
        /// The store product of a car, null while the store is not initialized.
        /// </summary>
        Product GetProduct(string itemId);

        string GetStoreId(string itemId);
    }
}
