/*
 * Keeps the ability upgrade panel in step with the player's active car and performs the upgrades.
 * UpdateViews pairs each AbilityView with the active car's ability of the same type, shows it and
 * subscribes OnUpgrade to its Upgraded event. A car-change broadcast or a finished upgrade runs
 * UpdateViews again. AbilityView calls the static Grade and GetGradeButtonActivity, so the
 * affordability check and the spend both read the same remote currency balance.
 */
using Common.Achievements;
using Common.Economics;
using Container;
using Common.EventsSystem;
using System.Linq;
using Units.Cars;
using UnityEngine;
using Zombies.Application;
using Common.Effects;
using Analytic;

namespace Zombies.UI
{
	public sealed class AbilitiesView : MonoBehaviour
	{
		[SerializeField]
		private AbilityView[] abilitiesViews;
		[SerializeField]
		private MainMenuView mainMenuView;
		[SerializeField]
		private CarView carView;
		[SerializeField]
		private EffectsSystem effectsSystem;

		private const string UPGRADE_SOUND_ID = "Upgrade";

		private void Awake()
		{
			// Paired with the removal in OnDestroy, so a destroyed panel is not called back on car
			// switches.
			EventHolder<GlobalEvents>.Dispatcher.AddListener<CarView>(GlobalEvents.CarChanged, OnCarChanged);
		}

		private void OnDestroy()
		{
			EventHolder<GlobalEvents>.Dispatcher.RemoveListener<CarView>(GlobalEvents.CarChanged, OnCarChanged);
		}

		private void Start()
		{
			// Start only detaches handlers. UpdateViews attaches them again, so each view ends
			// with exactly one subscription.
			for (var i = 0; i < abilitiesViews.Length; i++)
				abilitiesViews[i].Upgraded -= OnUpgrade;

			UpdateViews();
		}

		private void UpdateViews()
		{
			// Both early returns leave every view unchanged when there is no application manager
			// or no active car.
			if (!ContainerManager.Contains<ApplicationManager>())
				return;

			var activeCar = ContainerManager.Get<ApplicationManager>().PlayerAccount.ActiveCar;

			if (activeCar == null)
				return;

			var currency = ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.Currency;

			for (var i = 0; i < abilitiesViews.Length; i++)
			{
				var targetView = abilitiesViews[i];

				// A view whose type has no matching ability on this car is neither shown nor
				// subscribed, and it keeps whatever it displayed before.
				var targetAbility = activeCar.Abilities.FirstOrDefault(a => a.AbilityType == targetView.AbilityType);

				if (targetAbility != null)
				{
					targetView.Show(targetAbility);
					// Car changes update the views too; one handler each, or the upgrade sound repeats.
					targetView.Upgraded -= OnUpgrade;
					targetView.Upgraded += OnUpgrade;
				}
			}

			carView.ApplyAbilities(activeCar.Abilities);
		}

		private void OnUpgrade()
		{
			effectsSystem.Play(UPGRADE_SOUND_ID);

			// Handlers are detached before the refresh because UpdateViews adds them again.
			for (var i = 0; i < abilitiesViews.Length; i++)
				abilitiesViews[i].Upgraded -= OnUpgrade;

			UpdateViews();
		}

		public static bool Grade(Units.Abilities.AbilitiesTypes abilityType, int price)
		{
			if (!ContainerManager.Contains<ApplicationManager>())
				return false;

			var activeCar = ContainerManager.Get<ApplicationManager>().PlayerAccount.ActiveCar;

			if (activeCar == null)
				return false;

			var targetAbility = activeCar.Abilities.FirstOrDefault(a => a.AbilityType == abilityType);

			// The level rises by one and the price is deducted only while the ability is below its
			// top level. At the top nothing is spent, but the method still saves, broadcasts and
			// returns true.
			if (targetAbility.CurrentGradeLevel < targetAbility.GradeLevels.Count())
			{
				targetAbility.CurrentGradeLevel++;
				ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.DecreaseCurrency(price);
			}

			// This is true when every ability sits at its top level, so the achievements and the
			// full-upgrade event are reported on each call that finds the car fully upgraded.
			if (!activeCar.Abilities.Any(a => a.GradeLevels.Count() != a.CurrentGradeLevel))
			{
				if (ContainerManager.Contains<AchievementsManager>())
				{
					ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Mechanic, 1);
					ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.MadMechanic, 1);
				}

				AnalyticsSender.LogEvent(AnalyticsEvents.CarFullUpgrade, AnalyticsParameters.CarName, activeCar.CarName);
			}

			ContainerManager.Get<ApplicationManager>().SavePlayerAccount();

			EventHolder<GlobalEvents>.Dispatcher.Broadcast(GlobalEvents.CarUpgrade);

			return true;
		}


		public static bool GetGradeButtonActivity(int price)
		{
			if (!ContainerManager.Contains<ApplicationManager>())
				return false;

			// An equal balance counts as affordable: a balance of 100 enables a price of 100.
			return ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.Currency >= price;
		}

		private void OnCarChanged(CarView carView)
		{
			this.carView = carView;
			UpdateViews();
		}
	}
}
