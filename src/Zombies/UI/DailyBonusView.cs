/*
 * Shows one DailyBonus tile. A bonus that pays currency shows its amount and icon, and any other
 * bonus shows the car text and image. A day label wraps the bonus id into a single page's range.
 * SetAlpha fades the whole tile through its CanvasGroup so the list view can dim claimed days.
 */
namespace Zombies.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    using Common.GUI;
    using Common.DailyBonus;

    /// <summary>
    /// Represents gui representation of daily bonus.
    /// </summary>
    public sealed class DailyBonusView : BaseTargetViewer<DailyBonus>
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private Text currencyText;

        [SerializeField]
        private Text carText;

        [SerializeField]
        private Image currencyImage;

        [SerializeField]
        private Image carImage;

        [SerializeField]
        private Text statusText;
        
        public void SetAlpha(float alpha)
        {
            canvasGroup.alpha = alpha;
        }

        public override void Show(DailyBonus target)
        {
            base.Show(target);
            // All four reward elements are hidden first so a reused tile never keeps the other
            // reward type visible.
            currencyText.gameObject.SetActive(false);
            carText.gameObject.SetActive(false);
            carImage.gameObject.SetActive(false);           
            currencyImage.gameObject.SetActive(false);
            if (Target.CurrencyAmount > 0)
            {
                currencyText.gameObject.SetActive(true);
                currencyImage.gameObject.SetActive(true);
                currencyText.text = Target.CurrencyAmount.ToString();
            }
            else
            {
                carText.gameObject.SetActive(true);
                carImage.gameObject.SetActive(true);          
            }
            int id = Target.Id;
            // Maps ids past one page back into 1..page size. With a page size of 7, id 9 shows
            // "DAY 2" and id 14 shows "DAY 7" rather than "DAY 0".
            if (id > DailyBonusManager.ONE_PAGE_BONUSES_AMOUNT)
            {
                int dayInCycle = id % DailyBonusManager.ONE_PAGE_BONUSES_AMOUNT;
                if (dayInCycle > 0)
                {
                    id %= DailyBonusManager.ONE_PAGE_BONUSES_AMOUNT;
                }
                else
                {
                    id = DailyBonusManager.ONE_PAGE_BONUSES_AMOUNT;
                }
            }
            statusText.text = string.Format("DAY {0}", id);
        }
    }
}
