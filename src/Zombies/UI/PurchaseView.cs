/*
 * Shows a store item's price options and buys it. Show first hides the daily-bonus note and both
 * price buttons. If the active car has a daily-bonus reward, it shows that note and stops.
 * Otherwise it shows a soft-currency button, a real-money button or both, based on the currencies
 * the item lists. The soft-currency purchase passes the listed SC amount and plays the global
 * currency animation on error. The real-money purchase needs an initialized store and otherwise
 * shows a no-connection popup. A successful purchase reports achievement progress and raises
 * Purchased.
 */
using Common;
using Common.Achievements;
using Common.DailyBonus;
using Common.Economics;
using Common.GUI;
using Common.Purchases;
using Container;
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zombies.Application;
using Zombies.Social;

namespace Zombies.UI
{
    /// <summary>
    /// Класс, описывающий поведение окна покупки
    /// </summary>
    public sealed class PurchaseView : BaseTargetViewer<IStoreItem>
    {
        [SerializeField]
        private Text ingameCurrencyText = null;
        [SerializeField]
        private Text realMoneyCurrencyText = null;
        [SerializeField]
        private Text dailyBonusRewardText = null;

        [SerializeField]
        private CurrencyView globalCurrency = null;

        [SerializeField]
        private DOTweenAnimation realMoneyButtonTween = null;
        [SerializeField]
        private DOTweenAnimation ingameCurrencyButtonTween = null;

        [SerializeField]
        private GameObject dailyBonusInfoRoot = null;

        [SerializeField]
        private PopupView popupView;

        /// <summary>
        /// Возникает при совершении покупки
        /// </summary>
        public event System.Action Purchased = delegate { };

        /// <summary>
        /// Отображает покупку
        /// </summary>
        /// <param name="target"></param>
        public override void Show(IStoreItem target)
        {
            base.Show(target);

            // A null target leaves the previous UI state untouched.
            if (Target == null) return;

            // Everything is hidden first, so only the branch taken below decides what becomes
            // visible.
            dailyBonusInfoRoot.SetActive(false);
            ingameCurrencyText.transform.parent.gameObject.SetActive(false);
            realMoneyCurrencyText.transform.parent.gameObject.SetActive(false);

            if (ContainerManager.Contains<DailyBonusManager>() && ContainerManager.Contains<ApplicationManager>())
            {
                var activeCar = ContainerManager.Get<ApplicationManager>().PlayerAccount.ActiveCar;
            
                // A non-null reward means the car unlocks through daily play; its Id is shown as
                // the day count, so Id 5 reads "PLAY 5 DAYS TO UNLOCK THE CAR!", and the price
                // buttons stay hidden.
                var dailyBonus = ContainerManager.Get<DailyBonusManager>().RequestCarReward(activeCar.CarId);
                if (dailyBonus != null)
                {
                    dailyBonusInfoRoot.SetActive(true);
                    dailyBonusRewardText.text = $"PLAY {dailyBonus.Id} DAYS TO UNLOCK THE CAR!";
                    return;
                }
            }

            // The first currency coded SC is the in-game price.
            var ingameCurrency = Target.Currencies.FirstOrDefault(c => c.CurrencyCode == CurrencyCode.SC.ToString());
            if (ingameCurrency != null)
            {
                ingameCurrencyText.transform.parent.gameObject.SetActive(true);
                // The amount is cast to int before formatting.
                ingameCurrencyText.text = CurrencyView.ToCurrencyFormat((int)ingameCurrency.Current);
                ingameCurrencyButtonTween.DORestart();
            }
            // Any other currency counts as real money; the first match is used.
            var realMoneyCurrency = Target.Currencies.FirstOrDefault(c => c.CurrencyCode != CurrencyCode.SC.ToString());
            if (realMoneyCurrency != null)
            {
                realMoneyCurrencyText.transform.parent.gameObject.SetActive(true);
                realMoneyCurrencyText.text = string.Format("{0} {1}", realMoneyCurrency.CurrencyCode.ToString(), realMoneyCurrency.Current);
                // When both prices exist, the in-game tween is paused, so only the real-money
                // button animates.
                ingameCurrencyButtonTween.DOPause();
                realMoneyButtonTween.DORestart();
            }
        }

        /// <summary>
        /// Действия, выполняемые при нажатии на окно игровой валюты
        /// </summary>
        public void OnIngameCurrencyButtonClicked()
        {
            if (Target != null && ContainerManager.Contains<IStoreManager>())
            {
                // Passes the item ID with its SC price; on error the global currency view plays
                // its animations.
                ContainerManager.Get<IStoreManager>().TryUnlock(
                    Target.ItemInfo.ItemId,
                    Target.Currencies.FirstOrDefault(c => c.CurrencyCode == CurrencyCode.SC.ToString()).Current,
            OnPurchased, error => { globalCurrency.PlayAnimations(); });
            }
        }

        /// <summary>
        /// Действия, выполняемые при нажатии на плашку с реальной валютой
        /// </summary>
        public void OnRealMoneyCurrencyButtonClicked()
        {
            if (Target != null &&
                ContainerManager.Contains<Common.Purchases.IStoreManager>() &&
                ContainerManager.Get<Common.Purchases.IStoreManager>().IsInitialized)
            {
                // Only success is handled here; no error callback is passed.
                ContainerManager.Get<IStoreManager>().TryUnlock(Target.ItemInfo.ItemId, OnPurchased);
            } else
            {
                popupView.OnMessagePopUp("Traffic Slam: Zombie Drift Hunters", "There is no Internet connection available. Please try again later.");
            }
        }

        /// <summary>
        /// Действия, выполняемые при совершении покупки
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="transactionId"></param>
        private void OnPurchased(string itemId, string transactionId)
        {
            if (ContainerManager.Contains<AchievementsManager>())
            {
                // Each completed purchase adds 1 to the Armorer achievement before subscribers are
                // notified.
                ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Armorer, 1);
            }

            // Raised last, after achievement progress is reported.
            Purchased();
        }
    }
}
