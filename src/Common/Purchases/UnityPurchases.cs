/*
 * Init registers the products with Unity IAP and passes this object in as the listener. Once
 * OnInitialized stores the controller, IsInitialized is true and real-money purchases can start. A
 * real-money purchase keeps its callbacks in fields until ProcessPurchase or OnPurchaseFailed
 * calls them, so only one set of callbacks is held at a time. Soft-currency purchases never touch
 * the store: they check the remote account, debit it and save it at once. In the container the
 * object is registered as IStoreManager.
 */
using System;
using Analytic;
using Container;
using Data.Records;
using UnityEngine;
using UnityEngine.Purchasing;
using ValviLix.UnityDatabase;
using Zombies.Application;
using Zombies.UI;

namespace Common.Purchases
{
    /// <summary>
    /// Store of the no-ads and VIP products and one product per car, over Unity IAP; soft currency
    /// purchases are paid from the player's account.
    /// </summary>
    public sealed class UnityPurchases : IStoreManager, IStoreListener
    {
        /// <summary>
        /// Car product ids are the car id with this prefix; for example, car id "suv" becomes
        /// "car_suv".
        /// </summary>
        private const string CAR_STORE_ID_PREFIX = "car_";

        private IStoreController storeController;
        private Action<string, string> onPurchased;
        private Action<string> onError;

        #region IStoreManager implementation

        public event Action Initialized = delegate { };

        public bool IsInitialized => storeController != null;

        /// <summary>
        /// Initialized is raised when the store answers, also after a repeated Init.
        /// </summary>
        public void Init()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(NoAdsButton.PURCHASE_ID, ProductType.NonConsumable);
            builder.AddProduct(SubscriptionButton.PURCHASE_ID, ProductType.Subscription);

            // Every record in the car table adds one non-consumable product, so adding a car row
            // adds a store product.
            foreach (var car in Database.RuntimeInstance.GetTable<CarRecord>().Records)
            {
                builder.AddProduct(GetStoreId(car.CarModel.CarId), ProductType.NonConsumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public bool CheckPurchased(string productId)
        {
            // Needs a completed Init, because storeController is null until OnInitialized runs. No
            // prefix is added here, so productId must already be the full store id.
            return storeController.products.WithID(productId).hasReceipt;
        }

        public void TryUnlock(string itemId, Action<string, string> onPurchased, Action<string> onError = null)
        {
            if (!IsInitialized)
            {
                onError?.Invoke("Store is not initialized");
                return;
            }

            // A new purchase overwrites the callbacks of one still in progress.
            this.onPurchased = onPurchased;
            this.onError = onError;
            storeController.InitiatePurchase(itemId);
        }

        public void TryUnlock(string itemId, float price, Action<string, string> onPurchased, Action<string> onError)
        {
            var applicationManager = ContainerManager.Get<ApplicationManager>();

            // Example: with 90 in the account and a price of 100, onError is called and nothing is
            // debited. With 150, the balance drops to 50, the account is saved and onPurchased is
            // called with an empty transaction id.
            if (applicationManager.RemotePlayerAccount.Currency < price)
            {
                // This overload calls onError without a null check, so callers must pass one.
                onError("Not enough currency");
                return;
            }

            applicationManager.RemotePlayerAccount.DecreaseCurrency(price);
            applicationManager.SavePlayerAccount();
            onPurchased(itemId, string.Empty);
        }

        /// <summary>
        /// Returns null before the store is initialized; the item id is prefixed before the lookup.
        /// </summary>
        public Product GetProduct(string itemId) => IsInitialized ? storeController.products.WithID(GetStoreId(itemId)) : null;

        public string GetStoreId(string itemId) => CAR_STORE_ID_PREFIX + itemId;

        #endregion

        #region IContainerItem implementation

        public Type ItemType => typeof(IStoreManager);

        public void Dispose()
        {
        }

        #endregion

        #region IStoreListener implementation

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            // Raised every time the store answers, including after a repeated Init.
            Initialized();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // The failure is only logged. IsInitialized stays false, so TryUnlock then reports
            // that the store is not initialized.
            Debug.Log("Store initialization failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            var product = e.purchasedProduct;
            AnalyticsSender.LogPurchaseEvent(product.definition.id, product.transactionID);
            // Calls whatever callback the last TryUnlock stored; if none was stored, the purchase
            // is only logged to analytics.
            onPurchased?.Invoke(product.definition.id, product.transactionID);
            // Complete tells Unity IAP the purchase is finished, so it is not delivered again.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            onError?.Invoke(reason.ToString());
        }

        #endregion
    }
}
