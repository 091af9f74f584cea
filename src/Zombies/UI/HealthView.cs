/*
 * Mirrors an IDestroyableModel's health as text. Show writes the current value and subscribes to
 * HealthChanged, Hide unsubscribes, and each change rewrites the text while a target is set.
 */
namespace Zombies.UI
{
    using UnityEngine.UI;

    using Common.GUI;
    using Common.DamageSystem;

    /// <summary>
    /// Represents gui representation of health.
    /// </summary>
    public sealed class HealthView : BaseTargetViewer<IDestroyableModel>
    {
        [UnityEngine.SerializeField]
        private Text healthText;

        public override void Show(IDestroyableModel target)
        {
            base.Show(target);
            // Written here because the handler only runs on later changes.
            healthText.text = Target.Health.ToString();
            Target.HealthChanged += OnDamageGot;
        }

        public override void Hide()
        {
            if (Target != null)
            {
                Target.HealthChanged -= OnDamageGot;
            }
            base.Hide();
        }

        private void OnDamageGot()
        {
            if (Target != null)
            {
                healthText.text = Target.Health.ToString();
            }
        }
    }
}
