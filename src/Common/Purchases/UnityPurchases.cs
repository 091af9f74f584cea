using System;
using Analytic;
using Container;
using Data.Records;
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
    public sealed class UnityPurchases : IStoreManager
    {
        private const string CAR_STORE_ID_PREFIX = "com.sylenix.zombieroad.car_";

        public event Action Initialized = delegate { };

        public bool IsInitialized { get; private set; }

        public Type ItemType => typeof(IStoreManager);

        /// <summary>
        /// Initialized is raised when the store answers, also after a repeated Init.
        /// </summary>
        public void Init()
        {
            StandInStore.AddProduct(NoAdsButton.PURCHASE_ID);
            StandInStore.AddProduct(SubscriptionButton.PURCHASE_ID);

            foreach (var car in Database.RuntimeInstance.GetTable<CarRecord>().Records)
            {
                StandInStore.AddProduct(GetStoreId(car.CarModel.CarId), (decimal)car.CarModel.RMPrice);
            }

            StandInStore.Initialize(() =>
            {
                IsInitialized = true;
                Initialized();
            });
        }

        public bool CheckPurchased(string productId)
        {
            return StandInStore.GetProduct(productId).hasReceipt;
        }

        public void TryUnlock(string itemId, Action<string, string> onPurchased, Action<string> onError = null)
        {
            StandInStore.Purchase(itemId, (product, transactionId) =>
            {
                AnalyticsSender.LogPurchaseEvent(product.definition.id, transactionId);
                onPurchased(product.definition.id, transactionId);
            },
            reason => onError?.Invoke(reason));
        }

        public void TryUnlock(string itemId, float price, Action<string, string> onPurchased, Action<string> onError)
        {
            var applicationManager = ContainerManager.Get<ApplicationManager>();

            if (applicationManager.RemotePlayerAccount.Currency < price)
            {
                onError("Not enough currency");
                return;
            }

            applicationManager.RemotePlayerAccount.DecreaseCurrency(price);
            applicationManager.SavePlayerAccount();
            onPurchased(itemId, string.Empty);
        }

        public Product GetProduct(string itemId) => IsInitialized ? StandInStore.GetProduct(GetStoreId(itemId)) : null;

        public string GetStoreId(string itemId) => CAR_STORE_ID_PREFIX + itemId;

        public void Dispose()
        {
        }
    }
}
