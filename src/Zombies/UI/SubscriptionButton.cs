/*
 * Buys the subscription product through the store manager and hides the button once the product is
 * owned. On enable, visibility comes from CheckPurchased. If the store is not initialized yet, it
 * watches IsInitialized every frame and sets visibility once it becomes true. That watch is
 * replaced on each enable and disposed on destroy. A successful purchase turns ads off, removes
 * the advertisement manager from the container, reports the purchase to tracking and checks
 * visibility again.
 */
using System;
using Common.Advertisement;
using Common.GUI;
using Common.Purchases;
using Container;
using SpilGames.Unity.Base.Implementations.Tracking;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zombies.Application;

namespace Zombies.UI
{
    /// <summary>
    /// Button click leads to subscription buy.
    /// </summary>
    public sealed class SubscriptionButton : MonoBehaviour
    {
        public const string PURCHASE_ID = "com.sylenix.zombieroad.vip";

        private IDisposable disposable;

        private void Awake()
        {
            // The click is wired only when a Button sits on the same GameObject.
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnButtonClicked);
            }
        }

        private void OnDestroy()
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        private void OnEnable()
        {
            // Without a store manager, the button keeps its current visibility.
            if (!ContainerManager.Contains<IStoreManager>())
            {
                return;
            }

            if (!ContainerManager.Get<IStoreManager>().IsInitialized)
            {
                // Disposing the previous watch stops each enable from adding another one.
                if (disposable != null)
                {
                    disposable.Dispose();
                }

                disposable = ContainerManager.Get<IStoreManager>().ObserveEveryValueChanged(m => m.IsInitialized)
                            .Subscribe(initialize =>
                            {
                                if (initialize)
                                {
                                    gameObject.SetActive(initialize && !ContainerManager.Get<IStoreManager>().CheckPurchased(PURCHASE_ID));
                                }
                            });
            }
            else
            {
                gameObject.SetActive(!ContainerManager.Get<IStoreManager>().CheckPurchased(PURCHASE_ID));
            }
        }

        public void OnButtonClicked()
        {
            if (!ContainerManager.Contains<IStoreManager>())
            {
                return;
            }

            IStoreManager storeManager = ContainerManager.Get<IStoreManager>();
            storeManager.TryUnlock(PURCHASE_ID, OnPurchased, OnError);
        }

        private void OnPurchased(string skuId, string transactionId)
        {
            if (ContainerManager.Contains<AdvertisementManager>())
            {
                ContainerManager.Get<AdvertisementManager>().IsAvailable = false;
                ContainerManager.Get<AdvertisementManager>().HideAll();
                // After removal, later Contains<AdvertisementManager> checks fail, so ad code
                // guarded by them is skipped.
                ContainerManager.Remove<AdvertisementManager>();
            }
            SpilTracking.IAPPurchased(skuId, transactionId).Track();

            gameObject.SetActive(!ContainerManager.Get<IStoreManager>().CheckPurchased(PURCHASE_ID));
        }

        private void OnError(string reason)
        {
        }
    }
}
