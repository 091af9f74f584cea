/*
 * Displays an ICurrency's amount as abbreviated text and keeps it current. Show moves the Changed
 * subscription from any earlier target to the new one and paints the value at once, and Hide drops
 * the subscription. Each change rewrites the amount and shifts the icon left by a fixed width per
 * character. The static ToCurrencyFormat is also used by other views to format dollar amounts.
 */
namespace Zombies.UI
{
    using System.Linq;

    using UnityEngine;
    using UnityEngine.UI;

    using DG.Tweening;

    using Common.Economics;
    using Common.GUI;

    /// <summary>
    /// Represents gui representation of currency.
    /// </summary>
    public sealed class CurrencyView : BaseTargetViewer<ICurrency>
    {
        [SerializeField]
        private Text currencyCode;

        [SerializeField]
        private Text currencyAmount;

        [SerializeField]
        private Image currencyIcon;

        [SerializeField]
        private DOTweenAnimation[] animations;

        /// <summary>
        /// Icon x position captured in Awake; every amount change places the icon relative to it,
        /// so it is recorded before any Show.
        /// </summary>
        private float iconStartXPosition;

        /// <summary>
        /// Horizontal offset, in local units, applied per character of the amount text.
        /// </summary>
        private const float CHAR_WIDTH = 55;

        protected override void Awake()
        {
            base.Awake();
            if (currencyIcon != null)
            {
                iconStartXPosition = currencyIcon.transform.localPosition.x;
            }
        }

        public override void Show(ICurrency target)
        {
            // Unsubscribing from the old target before base.Show replaces it keeps a reused view
            // from reacting to a currency it no longer shows.
            if (Target != null)
            {
                Target.Changed -= OnValueChanged;
            }
            base.Show(target);
            if (Target != null)
            {
                OnValueChanged();
                if (currencyCode != null && !string.IsNullOrEmpty(Target.CurrencyCode))
                {
                    currencyCode.text = Target.CurrencyCode;
                }
                Target.Changed += OnValueChanged;
            }                              
        }

        public override void Hide()
        {
            if (Target != null)
            {
                Target.Changed -= OnValueChanged;
            }                               
            base.Hide();
        }

        private void OnValueChanged()
        {
            if (Target == null || currencyAmount == null)
            {
                return;
            }

            currencyAmount.text = ToCurrencyFormat(((int)Target.Current));
            // Example: an amount of 1500 formats as "1.5K", which is four characters, so the icon
            // sits 4 * 55 = 220 units left of its start.
            float x = iconStartXPosition - currencyAmount.text.Count() * CHAR_WIDTH;
            if (currencyIcon != null)
            {
                currencyIcon.transform.localPosition = new Vector2(x, currencyIcon.transform.localPosition.y);
            }
        }

        public void PlayAnimations()
        {
            if (animations != null && animations.Any())
            {
                for (int i = 0; i < animations.Length; i++)
                {
                    animations[i].DORestart();
                }
            }
        }
        #region INSTANCE API


        /// <summary>
        /// Abbreviates amounts. A million or more becomes whole millions with "M" (2,750,000 -&gt;
        /// "2M"). From 1000 up it becomes thousands with one truncated decimal (1550 -&gt; "1.5K",
        /// 2000 -&gt; "2K"). Smaller or negative values print unchanged.
        /// </summary>
        public static string ToCurrencyFormat(int currencyAmount)
        {
            string inCurrencyFormat = string.Format("{0}", currencyAmount);
            if (currencyAmount >= 1000000)
            {
                inCurrencyFormat = string.Format("{0}M", (currencyAmount / 1000000));
                return inCurrencyFormat;
            }
            if (currencyAmount >= 1000)
            {
                int whole = currencyAmount / 1000;
                // Takes the hundreds digit of the remainder: 1550 % 1000 = 550, divided by 100 is
                // 5.5, floored to 5.
                float tenths = Mathf.Floor(currencyAmount % 1000 / 100f);
                if (tenths != 0)
                {
                    inCurrencyFormat = string.Format("{0}.{1}K", whole, tenths);
                }                
                else
                {
                    inCurrencyFormat = string.Format("{0}K", whole);
                }
                return inCurrencyFormat;
            }
            return inCurrencyFormat;
        }

        #endregion

    }
}
