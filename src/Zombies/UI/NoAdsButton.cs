/*
 * Button that starts the no-ads purchase and hides itself once that item is owned. On enable it
 * sets its active state from CheckPurchased when the store is ready. Otherwise it watches
 * IsInitialized and applies the same rule once initialization completes, keeping one subscription.
 * A successful purchase marks ads unavailable, hides all ads and removes the advertisement manager
 * from the container before hiding the button. Without an initialized store, a click shows a
 * no-connection popup.
 */
using Analytic;
using Common.Purchases;
using Container;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zombies.UI
{
    /// <summary>
    /// Класс, описывающий поведение кнопки отключения рекламы
    /// </summary>
    public sealed class NoAdsButton : MonoBehaviour
    {
        [SerializeField]
        private PopupView popupView = null;
        /// <summary>
        /// Appended to the analytics event name, so each placement of the button logs its own
        /// event.
        /// </summary>
        [SerializeField]
        private string placeName = null;

        /// <summary>
        /// Store item ID checked and bought by every path in this class.
        /// </summary>
        public const string PURCHASE_ID = "com.sylenix.zombieroad.noads";

        private IDisposable disposable;

        /// <summary>
        /// Действия, выполняемые при пробуждении
        /// </summary>
        private void Awake()
        {
            // The click is wired in code; when no Button is on the object, nothing is wired and
            // only external calls reach OnButtonClicked.
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnButtonClicked);
            }
        }

        /// <summary>
        /// Действия, выполняемые при уничтожении
        /// </summary>
        private void OnDestroy()
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Действия, выполяемые при активации объекта
        /// </summary>
        private void OnEnable()
        {
            if (ContainerManager.Contains<IStoreManager>())
            {
                if (!ContainerManager.Get<IStoreManager>().IsInitialized)
                {
                    // Dropping an earlier subscription keeps a single observer when the object is
                    // enabled several times before the store initializes.
                    if (disposable != null)
                        disposable.Dispose();

                    disposable = ContainerManager.Get<IStoreManager>()
                        .ObserveEveryValueChanged(m => m.IsInitialized)
                        .Subscribe(initialize =>
                        {
                            if (initialize)
                            {
                                // initialize is always true inside this branch, so the button
                                // stays active only while the item is not yet purchased.
                                gameObject.SetActive(initialize && !ContainerManager.Get<IStoreManager>().CheckPurchased(PURCHASE_ID));
                            }
                        });
                }
                else
                {
                    gameObject.SetActive(!ContainerManager.Get<IStoreManager>().CheckPurchased(PURCHASE_ID));
                }
            }
        }

        /// <summary>
        /// Действия, выполняемые при нажатии на кнопку
        /// </summary>
        public void OnButtonClicked()
        {
            if (ContainerManager.Contains<IStoreManager>() && ContainerManager.Get<IStoreManager>().IsInitialized)
            {
                var store = ContainerManager.Get<IStoreManager>();
                store.TryUnlock(PURCHASE_ID, OnPurchased, OnError);
                // Logged when the purchase is started, before its outcome is known.
                AnalyticsSender.LogEvent($"noAds{placeName}", string.Empty, string.Empty);
            }
            else
            if (popupView != null)
            {
                popupView.OnMessagePopUp("Traffic Slam: Zombie Drift Hunters", "There is no Internet connection available. Please try again later.");
            }
        }

        /// <summary>
        /// Действия, выполняемые при совершении покупки
        /// </summary>
        /// <param name="skuId"></param>
        /// <param name="transactionId"></param>
        private void OnPurchased(string skuId, string transactionId)
        {
            if (ContainerManager.Contains<Common.Advertisement.AdvertisementManager>())
            {
                // Marking the manager unavailable also stops the banner condition in MainMenuView
                // from passing as long as the manager stays registered.
                ContainerManager.Get<Common.Advertisement.AdvertisementManager>().IsAvailable = false;
                ContainerManager.Get<Common.Advertisement.AdvertisementManager>().HideAll();
                // After removal, every Contains check for the advertisement manager fails, so
                // later code skips all ad work.
                ContainerManager.Remove<Common.Advertisement.AdvertisementManager>();
            }

            // Re-reads the purchase state rather than assuming success, so the button hides only
            // if the store now reports the item as owned.
            gameObject.SetActive(!ContainerManager.Get<IStoreManager>().CheckPurchased(PURCHASE_ID));
        }

        /// <summary>
        /// Действия, выполняемые ошибке во время покупки
        /// </summary>
        /// <param name="reason"></param>
        private void OnError(string reason)
        {
        }
    }
}
