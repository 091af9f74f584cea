/*
 * Shows the remote player account: soft currency, current level, player ID and an SDK user ID.
 * Awake registers Start as the listener for the car-upgrade and balance-changed global events, and
 * OnDestroy removes it. Each such event then redraws the view from the account held by
 * ApplicationManager. Each text field is optional and left alone when not assigned.
 */
using Common.Economics;
using Container;
using UnityEngine;
using UnityEngine.UI;

namespace Zombies.UI
{
    /// <summary>
    /// Класс, описывающий поведение окна игрового аккаунта
    /// </summary>
    public sealed class PlayerAccountView : Common.GUI.BaseTargetViewer<Social.RemotePlayerAccount>
    {
        [SerializeField]
        private CurrencyView currencyView = null;
        [SerializeField]
        private Text currentLevelText = null;
        [SerializeField]
        private Text userIdText = null;
        [SerializeField]
        private Text spilUserIdText = null;
        /// <summary>
        /// Действия, выполняемые при пробуждении
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Start itself serves as the event handler, so initial display and refreshes share one
            // path.
            Common.EventsSystem.EventHolder<Application.GlobalEvents>.Dispatcher.AddListener(Application.GlobalEvents.CarUpgrade, Start);
            Common.EventsSystem.EventHolder<Application.GlobalEvents>.Dispatcher.AddListener(Application.GlobalEvents.BalanceChanged, Start);
        }

        /// <summary>
        /// Действия, выполняемые при уничтожении объекта
        /// </summary>
        protected override void OnDestroy()
        {
            // Listeners are removed before the base teardown, so no event reaches Start on a
            // destroyed object.
            Common.EventsSystem.EventHolder<Application.GlobalEvents>.Dispatcher.RemoveListener(Application.GlobalEvents.CarUpgrade, Start);
            Common.EventsSystem.EventHolder<Application.GlobalEvents>.Dispatcher.RemoveListener(Application.GlobalEvents.BalanceChanged, Start);
            base.OnDestroy();
        }

        /// <summary>
        /// Действия, выполняемые при запуске
        /// </summary>
        private void Start()
        {
            if (ContainerManager.Contains<Application.ApplicationManager>())
            {
                // Without ApplicationManager nothing is shown and the fields keep their scene
                // values.
                Show(ContainerManager.Get<Application.ApplicationManager>().RemotePlayerAccount);
            }
        }

        /// <summary>
        /// Отображает аккаунт
        /// </summary>
        /// <param name="target"></param>
        public override void Show(Social.RemotePlayerAccount target)
        {
            base.Show(target);

            if (currencyView != null)
            {
                // The raw account amount is wrapped as soft currency for the currency view.
                currencyView.Show(new SoftCurrency(Target.Currency));
            }

            if (currentLevelText != null)
            {
                // Pads to two digits below 10: level 7 shows "07", level 12 shows "12".
                currentLevelText.text = string.Format(Target.CurrentLevel >= 10 ? "{0}" : "0{0}", Target.CurrentLevel);
            }

            if (userIdText != null)
            {
                userIdText.text = string.Format("{0}", Target.PlayerId);
            }

            if (spilUserIdText != null)
            {
                // Reads the ID from the SDK singleton each time the view is redrawn.
                spilUserIdText.text = string.Format("{0}", SpilGames.Unity.Spil.Instance.GetSpilUserId());
            }
        }
    }
}
