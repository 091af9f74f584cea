/*
 * Presents the page of daily bonuses that holds the current one and handles claiming it. Show
 * loads every bonus and the current id from DailyBonusManager, fills that page's tiles and dims
 * those before the current one. It then puts the highlighted small view in the current tile's
 * place while the big view shows the same bonus. Claiming either credits currency, saves and
 * closes, or unlocks and activates the rewarded car, saves and reveals the new-car panel, leaving
 * OnUseCarButtonClicked to close.
 */
namespace Zombies.UI
{
    using System.Linq;

    using UnityEngine;
    using UnityEngine.UI;

    using Analytic;

    using Common.GUI;
    using Common.Advertisement;
    using Common.DailyBonus;
    using Container;

    using Zombies.Application;
    using Zombies.Social;

    using Units.Cars;

    /// <summary>
    /// Represents gui representation of selecting daily bonuses.
    /// </summary>
    public sealed class DailyBonusesView : BaseViewer
    {
        [SerializeField]
        private DailyBonusView[] dailyBonusViewers;

        [SerializeField]
        private DailyBonusView currentBonusSmall;

        [SerializeField]
        private DailyBonusView currentBonusBig;

        [SerializeField]
        private AnimatedBlocks newCarBlocks;

        [SerializeField]
        private CarChooseView carChooseView;

        [SerializeField]
        private float rewardedAlpha = 0.5f;

        /// <summary>
        /// Shows gui viewer.
        /// </summary>
        public override void Show()
        {
            DailyBonusManager manager = ContainerManager.Get<DailyBonusManager>();
            DailyBonus[] bonuses = manager.LoadDailyBonuses().Bonuses;
            int currentId = manager.RequestCurrentBonusId();
            // Start index of the page holding the current bonus: with a page size of 7, current id
            // 9 gives page start 7, so tile index 2 is the current one.
            int pageStart = (currentId / DailyBonusManager.ONE_PAGE_BONUSES_AMOUNT) * DailyBonusManager.ONE_PAGE_BONUSES_AMOUNT;
            // A negative id means there is no bonus to offer, and the view stays hidden.
            if (currentId < 0)
            {
                return;
            }
            base.Show();
            int i;
            for (i = 0; i < dailyBonusViewers.Length; i++)
            {
                // Stops filling tiles when the last page has fewer bonuses than there are viewers.
                if (i + pageStart >= bonuses.Length)
                {
                    break;
                }
                // Tiles before the current one are faded to rewardedAlpha, while the current and
                // later tiles stay fully opaque.
                dailyBonusViewers[i].SetAlpha(currentId - pageStart <= i ? 1 : rewardedAlpha);
                dailyBonusViewers[i].Show(bonuses[pageStart + i]);
            }
            DailyBonusView dailyBonusView = dailyBonusViewers[currentId - pageStart];
            // The small current-bonus view takes the hidden tile's parent and sibling index so it
            // appears exactly in that tile's slot of the layout.
            currentBonusSmall.transform.SetParent(dailyBonusView.transform.parent);
            currentBonusSmall.transform.SetSiblingIndex(dailyBonusView.transform.GetSiblingIndex());
            dailyBonusView.gameObject.SetActive(false);
            currentBonusSmall.Show(bonuses[currentId]);
            currentBonusBig.Show(bonuses[currentId]);
            AnalyticsSender.LogEvent(AnalyticsEvents.DailyRewardOpen);
        }

        #region INSTANCE API

        public void OnClaimButtonClicked()
        {
            // Does nothing unless both managers are registered in the container.
            if (ContainerManager.Contains<DailyBonusManager>() && ContainerManager.Contains<ApplicationManager>())
            {
                RemotePlayerAccount remotePlayerAccount = ContainerManager.Get<ApplicationManager>().RemotePlayerAccount;
                DailyBonus dailyBonus = ContainerManager.Get<DailyBonusManager>().RequestReward();
                // A positive currency amount marks a currency reward, and anything else is treated
                // as a car reward identified by CarId.
                if (dailyBonus.CurrencyAmount > 0)
                {
                    remotePlayerAccount.IncreaseCurrency(dailyBonus.CurrencyAmount);
                    ContainerManager.Get<ApplicationManager>().SavePlayerAccount();
                    AnalyticsSender.LogEvent(AnalyticsEvents.RewardedDaily.ToString(), "currency", dailyBonus.CurrencyAmount.ToString());                    
                    Hide();
                }
                else
                {
                    // The car chooser is turned off before the account change and back on only
                    // after the rewarded car is bought, made active and saved.
                    carChooseView.gameObject.SetActive(false);
                    var cars = ContainerManager.Get<ApplicationManager>().PlayerAccount.Cars;
                    var carModel = cars.FirstOrDefault(c => c.CarId == dailyBonus.CarId);
                    carModel.Bought = true;
                    ContainerManager.Get<ApplicationManager>().PlayerAccount.SetActiveCar(carModel);                    
                    ContainerManager.Get<ApplicationManager>().SavePlayerAccount();                   
                    carChooseView.gameObject.SetActive(true);
                    newCarBlocks.gameObject.SetActive(true);
                    newCarBlocks.Show();
                    AnalyticsSender.LogEvent(AnalyticsEvents.RewardedDaily.ToString(), "car", dailyBonus.CarId);
                }
            }
        }

        public void OnUseCarButtonClicked()
        {
            Hide();
        }

        #endregion
    }
}
