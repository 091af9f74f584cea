/*
 * Shows a running death count held in its own nested data class. Increase adds to the count and
 * raises Changed. The view subscribes in Show, unsubscribes in Hide and rewrites its text on each
 * change.
 */
namespace Zombies.UI
{
    using UnityEngine.UI;

    using Common.GUI;

    /// <summary>
    /// Represents gui representation of death counter.
    /// </summary>
    public sealed class DeathCounterView : BaseTargetViewer<DeathCounterView.DeathCounterViewData>
    {
        [UnityEngine.SerializeField]
        private Text deathAmount;

        public override void Show(DeathCounterViewData target)
        {
            base.Show(target);
            if (Target != null)
            {
                // Paints the current value at once rather than waiting for the first Increase.
                OnValueChanged();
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
            deathAmount.text = Target.Current.ToString();
        }

        #region INSTANCE API

        /// <summary>
        /// Represents death counter's view data.
        /// </summary>
        public sealed class DeathCounterViewData
        {
            private int current;

            /// <summary>
            /// Starts as an empty delegate so Increase can invoke it without a null check, even
            /// when nothing is subscribed.
            /// </summary>
            private System.Action changed = () => { };

            public int Current
            {
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Accepts any int, so a negative argument lowers the count; Changed is raised after
            /// the value is updated.
            /// </summary>
            public void Increase(int toIncrease)
            {
                this.current += toIncrease;
                changed();
            }

            public event System.Action Changed
            {
                add
                {
                    changed += value;
                }
                remove
                {
                    changed -= value;
                }
            }
        }

        #endregion
    }
}
