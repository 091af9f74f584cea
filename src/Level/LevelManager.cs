/*
 * Runs one level: it scales the level's distance and reward by the global settings, wires a car to
 * a level generator, shows the HUD, and turns removed obstacles and zombies into points, effects
 * and achievement progress. The expected order is the constructor, then ApplyCar, then StartLevel.
 * The level ends either through the progress view's completion callback or when the car is
 * destroyed, which first passes through at most one revive offer. Both endings reach
 * ShowFinishScreen, which pays out the reward, saves the account and shows the result. Dispose
 * unhooks the events and releases the generator, the car and every registered disposable.
 */
using System;
using System.Linq;
using Common;
using Common.Achievements;
using Common.Economics;
using Common.EventsSystem;
using Common.GUI;
using Common.Tutorial;
using Container;
using DG.Tweening;
using JetBrains.Annotations;
using UniRx;
using Units.Cars;
using Units.Obstacles;
using Units.Zombies;
using UnityEngine;
using Zombies.Application;
using Zombies.UI;
using Object = UnityEngine.Object;

namespace Level
{
	public sealed class LevelManager : IContainerItem, IDisposable
	{
		private float levelTime;
		/// <summary>
		/// Counts kills in this level. Zero marks the first kill for the zombie tutorial, and
		/// reaching ZombiesForSpecialAbility fires the car's special ability.
		/// </summary>
		private int killedZombiesCounter;
		/// <summary>
		/// Set when the revive offer is shown, so each level offers at most one revive.
		/// </summary>
		private bool reviveUsed;
		/// <summary>
		/// Limits the special ability to one trigger per level.
		/// </summary>
		private bool specialAbilityUsed;

		[CanBeNull]
		private CarController carController;

		[CanBeNull]
		private LevelGenerator levelGenerator;

		/// <summary>
		/// Holds zombie points only, while levelCurrency gets both zombie and obstacle points, so
		/// their difference is the obstacle share at the finish.
		/// </summary>
		private ICurrency zombieCurrency;
		private ICurrency levelCurrency;
		private DeathCounterView.DeathCounterViewData deathCounterViewData;
		/// <summary>
		/// Created in StartLevel and null before it. It also holds the progress that the finish
		/// reward and the revive screen read.
		/// </summary>
		private LevelProgressView.LevelProgressViewData levelProgressViewData;

		[NotNull]
		private readonly LevelSettings levelSettings;

		[NotNull]
		private readonly UniRx.CompositeDisposable disposables;

		/// <summary>
		/// Seconds on the time-scale-ignoring scheduler before the revive offer after a crash, and
		/// before the finish view after a completed level.
		/// </summary>
		private const float FINISH_SCREEN_DELAY = 1.5f;

		public LevelManager([NotNull]LevelSettings levelSettings)
		{
			this.levelSettings = levelSettings;

			if (ContainerManager.Contains<ApplicationManager>())
			{
				// The global multipliers scale a copy, so the record's shared values stay as they are
				// for the next play.
				this.levelSettings.LevelParameters = this.levelSettings.LevelParameters.Clone();
				// Example: a distance of 100 with a global factor of 1.5 gives 150. Without an
				// ApplicationManager the record's values are used unscaled.
				this.levelSettings.LevelParameters.LevelDistance *= ContainerManager.Get<ApplicationManager>().GlobalLevelSettings.LevelDistance;
				this.levelSettings.LevelParameters.LevelReward *= ContainerManager.Get<ApplicationManager>().GlobalLevelSettings.LevelReward;
			}

			// Both counters start at zero for each level, and the finish screen reads their
			// totals.
			this.zombieCurrency = new SoftCurrency(0f);
			this.levelCurrency = new SoftCurrency(0f);
			this.disposables = new UniRx.CompositeDisposable();
			this.deathCounterViewData = new DeathCounterView.DeathCounterViewData();
		}

		/// <summary>
		/// Must run before StartLevel, because StartLevel and Dispose read the car and generator it
		/// stores.
		/// </summary>
		public void ApplyCar([NotNull] CarController carController)
		{
			this.carController = carController;
			// Removed again on each crash; the revive path subscribes a second time.
			this.carController.DestroyableModel.Destroyed += OnCarDestroyed;

			// The generator follows the car's transform and reports each removed obstacle and
			// zombie back to this manager.
			this.levelGenerator = new LevelGenerator(this.carController.GetTransform(), this.levelSettings);
			this.levelGenerator.ObstacleRemoved += OnObstacleRemoved;
			this.levelGenerator.ZombieRemoved += OnZombieRemoved;
		}

		public void StartLevel()
		{
			// The progress view data receives OnLevelComplete as a callback, which is the only
			// route by which this class learns the level is complete.
			this.levelProgressViewData = new LevelProgressView.LevelProgressViewData(this.levelSettings.LevelIndex, this.carController.AccelerationModel, this.levelSettings.LevelParameters.LevelDistance, OnLevelComplete);

			ContainerManager.Get<IDisplayer>().Display(this.levelProgressViewData);
			ContainerManager.Get<IDisplayer>().Display(this.levelCurrency);
			ContainerManager.Get<IDisplayer>().Display(this.deathCounterViewData);
			ContainerManager.Get<IDisplayer>().Display(this.levelSettings.CheerfulWords);

			this.levelGenerator.StartLevel();
			this.levelSettings.LevelSounds.StartWork();

			// Levels up to 50 log a per-level event name such as Level_7_start, while later levels
			// share one event and pass the number as a parameter. The complete and failed events
			// use the same split.
			if (this.levelSettings.LevelIndex <= 50)
			{
				Analytic.AnalyticsSender.LogEvent(string.Format("Level_{0}_start", this.levelSettings.LevelIndex), Analytic.AnalyticsParameters.LevelNumber.ToString(), (int)this.levelSettings.LevelIndex);
			}
			else
			{
				Analytic.AnalyticsSender.LogEvent(Analytic.AnalyticsEvents.LevelStart, Analytic.AnalyticsParameters.LevelNumber, (int)this.levelSettings.LevelIndex);
			}

			// Fires after LevelDistance / 2 seconds of main-thread time, for example 75 s for a
			// distance of 150. It is kept in disposables so Dispose cancels it if the level ends
			// first.
			this.disposables.Add(UniRx.Scheduler.Schedule(UniRx.Scheduler.MainThread, UniRx.Scheduler.MainThread.Now.AddSeconds(this.levelSettings.LevelParameters.LevelDistance / 2f), OnMostDistanceComplete));
		}

		/// <summary>
		/// On level 1 with a tutorial, the progress bar's width pulses between 1 and 1.1 without
		/// end until the distance step's callback kills the tween and restores the scale.
		/// </summary>
		private void OnMostDistanceComplete()
		{
			if (this.levelSettings.LevelIndex == 1 && ContainerManager.Contains<TutorialManager>())
			{
				var progressViewTween = this.levelSettings.ProgressView.transform.DOScaleX(1.1f, 0.1f).SetLoops(-1, LoopType.Yoyo);

				ContainerManager.Get<TutorialManager>().CreateTutorialStep(TutorialSteps.Distance,() =>
				{
					progressViewTween.Kill();
					this.levelSettings.ProgressView.transform.localScale = Vector3.one;
				});
			}
		}

		/// <summary>
		/// Ties an outside subscription to the level's lifetime, so Dispose releases it with the
		/// rest.
		/// </summary>
		public void RegisterDisposable(IDisposable disposable)
		{
			disposables.Add(disposable);
		}

		/// <summary>
		/// Obstacle points go only to levelCurrency, not to zombieCurrency.
		/// </summary>
		private void OnObstacleRemoved([NotNull] ObstacleController obstacle)
		{
			levelSettings.EffectsSystem.PlayAtPosition(obstacle.DestructionEffectId, obstacle.GetTransform().position);
			levelCurrency.Increase(obstacle.Points);
		}

		private void OnZombieRemoved([NotNull] ZombieController zombie)
		{
			// On the first kill of a level after level 1, a newly created zombie tutorial step
			// pays the points out as a slow money animation instead of all at once.
			if (this.killedZombiesCounter == 0)
			{
				if (this.levelSettings.LevelIndex > 1 && ContainerManager.Contains<TutorialManager>())
				{
					if (ContainerManager.Get<TutorialManager>().CreateTutorialStep(TutorialSteps.Zombie))
					{
						levelSettings.EffectsSystem.PlayAtPosition("MoneyFlyEffect", Vector3.zero);
						// Starts after 3 - Points seconds, then adds one coin every 0.1 s.
						// Example: 2 points start after 1 s and land at about 1.1 s and 1.2 s. The
						// time-scale-ignoring scheduler keeps this running while Time.timeScale is
						// 0.
						var fromTime = Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(3f - zombie.Points);
						Scheduler.Schedule(Scheduler.MainThreadIgnoreTimeScale, fromTime, _ =>
						{
							for (int i = 1; i <= zombie.Points; i++)
							{
								float delay = i * 0.1f;
								var time = Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(delay);
								Scheduler.Schedule(Scheduler.MainThreadIgnoreTimeScale, time, () =>
								{
									levelCurrency.Increase(1);
									zombieCurrency.Increase(1);
								});
							}
						});
					}
					else
					{
						this.levelCurrency.Increase(zombie.Points);
						this.zombieCurrency.Increase(zombie.Points);
					}
				}
				else
				{
					this.levelCurrency.Increase(zombie.Points);
					this.zombieCurrency.Increase(zombie.Points);
				}
			}
			else
			{
				this.levelCurrency.Increase(zombie.Points);
				this.zombieCurrency.Increase(zombie.Points);
			}

			this.levelSettings.EffectsSystem.PlayAtPosition(zombie.DestructionEffectId, zombie.GetTransform().position);
			// The death counter and the cheerful words count the kill at once, even when the coins
			// above arrive later.
			this.deathCounterViewData.Increase(zombie.Points);
			this.levelSettings.CheerfulWords.IncreaseKilledZombie();
			this.killedZombiesCounter++;

			// Example: with the default of 3, the third kill triggers the ability. The GUI is
			// hidden by zero scale until the car's ability callback restores it.
			if (this.specialAbilityUsed == false && this.killedZombiesCounter >= this.levelSettings.LevelParameters.ZombiesForSpecialAbility)
			{
				this.specialAbilityUsed = true;
				this.levelSettings.GUIRoot.transform.localScale = Vector3.zero;
				this.carController.UseSpecialAbility(() =>
				{
					this.levelSettings.GUIRoot.transform.localScale = Vector3.one;
				});
			}

			// Each kill adds one step toward these four achievements.
			if (ContainerManager.Contains<AchievementsManager>())
			{
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Cleaner, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Armorer, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Slayer, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Butcher, 1);
			}
		}

		/// <summary>
		/// Reached through the callback given to the progress view data in StartLevel.
		/// </summary>
		private void OnLevelComplete()
		{
			if (ContainerManager.Contains<ApplicationManager>())
			{
				// The account's level advances only when an ApplicationManager exists.
				ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.IncreaseLevel();
				if (this.levelSettings.LevelIndex <= 50)
				{
					Analytic.AnalyticsSender.LogEvent(string.Format("Level_{0}_complete", this.levelSettings.LevelIndex), Analytic.AnalyticsParameters.LevelNumber.ToString(), (int)this.levelSettings.LevelIndex);
				}
				else
				{
					Analytic.AnalyticsSender.LogEvent(Analytic.AnalyticsEvents.LevelComplete, Analytic.AnalyticsParameters.LevelNumber, (int)this.levelSettings.LevelIndex);
				}
			}

			// Unparents the camera, so later changes to its former parent no longer move it.
			this.levelSettings.MainCamera.transform.SetParent(null);
			this.carController.RemoveTail();
			// Releases the generator and the car events before the payout is computed and the
			// finish view is shown.
			Dispose();

			ShowFinishScreen(true);

			if (ContainerManager.Contains<AchievementsManager>())
			{
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Survivor, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Hero, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.RoadKeeper, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Ambitious, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Explorer, 1);
			}
		}

		/// <summary>
		/// Handles a crash: it logs the failure, plays the car's destruction effect, hides the car
		/// and pauses progress, then offers a revive after FINISH_SCREEN_DELAY.
		/// </summary>
		private void OnCarDestroyed()
		{
			// Unsubscribing first keeps a second Destroyed event from running this twice; the
			// revive path in ShowReviveScreen subscribes again.
			carController.DestroyableModel.Destroyed -= OnCarDestroyed;

			if (this.levelSettings.LevelIndex <= 50)
			{
				Analytic.AnalyticsSender.LogEvent(string.Format("Level_{0}_failed", this.levelSettings.LevelIndex), Analytic.AnalyticsParameters.LevelNumber.ToString(), (int)this.levelSettings.LevelIndex);
			}
			else
			{
				Analytic.AnalyticsSender.LogEvent(Analytic.AnalyticsEvents.LevelFailed, Analytic.AnalyticsParameters.LevelNumber, (int)this.levelSettings.LevelIndex);
			}

			// Falls back to the world origin when the car's transform is gone.
			var effectPosition = (this.carController.GetTransform() != null) ? this.carController.GetTransform().position : Vector3.zero;
			this.levelSettings.EffectsSystem.PlayAtPosition(this.carController.DestructionEffectId, effectPosition);
			this.levelSettings.CheerfulWords.ForceHide();
			var fromTime = Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(LevelManager.FINISH_SCREEN_DELAY);

			// Uses the time-scale-ignoring scheduler, so the delay passes even while
			// Time.timeScale is 0.
			Scheduler.Schedule(Scheduler.MainThreadIgnoreTimeScale, fromTime, ShowReviveScreen);

			this.levelProgressViewData.IsPaused = true;
			this.carController.RemoveTail();
			// Hides the car by zero scale instead of destroying it, so a revive can bring it back
			// with scale one.
			this.carController.GetTransform().localScale = Vector3.zero;
			this.carController.Dispose();
		}

		/// <summary>
		/// Offers the revive once per level, and only when an ApplicationManager exists. In every
		/// other case it goes straight to a failed finish.
		/// </summary>
		private void ShowReviveScreen()
		{
			if (this.reviveUsed || ContainerManager.Contains<ApplicationManager>() == false)
			{
				ShowFinishScreen(false);
				return;
			}

			this.reviveUsed = true;
			// Freezes gameplay while the offer is open. Both answers restore time: accepting does
			// it directly, and declining does it through ShowFinishScreen.
			Time.timeScale = 0f;

			// Accepting undoes what OnCarDestroyed did: it resubscribes, revives the car, restores
			// its scale and unpauses progress.
			ContainerManager.Get<IDisplayer>().Display(new ReviveView.ReviveViewData(() =>
			{
				Time.timeScale = 1f;
				this.carController.DestroyableModel.Destroyed += OnCarDestroyed;
				this.carController.Revive();
				this.carController.GetTransform().localScale = Vector3.one;
				this.levelProgressViewData.IsPaused = false;
			}, () => { ShowFinishScreen(false); }, this.levelProgressViewData.CurrentProgress, (int)this.levelSettings.LevelIndex));
		}

		private void ShowFinishScreen(bool levelCompleted)
		{
			// Reset here because a declined revive arrives with time still frozen.
			Time.timeScale = 1f;

			// Example: 30 zombie points and 20 obstacle points give levelCurrency 50, so
			// levelReward is 20. At 80% progress with a LevelReward of 200, finishReward is
			// (int)(0.8 * 200) = 160, making totalReward 210.
			float zombieReward = zombieCurrency.Current;
			float levelReward = levelCurrency.Current - zombieCurrency.Current;
			int finishReward = (int)(this.levelProgressViewData.CurrentProgress / 100f * this.levelSettings.LevelParameters.LevelReward);
			var totalReward = zombieReward + levelReward + finishReward;

			if (ContainerManager.Contains<ApplicationManager>())
			{
				// The reward is credited, a failure is counted and the account is saved only when
				// an ApplicationManager exists.
				ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.IncreaseCurrency(totalReward);

				if (levelCompleted == false)
				{
					ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.IncreaseFailedLevels();
				}

				ContainerManager.Get<ApplicationManager>().SavePlayerAccount();
			}

			var levelFinishViewData = new LevelFinishView.LevelFinishViewData(
				this.levelSettings.LevelIndex,
				zombieReward,
				levelReward,
				finishReward,
				totalReward,
				levelCompleted,
				this.levelProgressViewData.CurrentProgress);

			// A completed level waits FINISH_SCREEN_DELAY before its view appears. A failed level
			// shows at once, because the revive delay has already passed.
			if (levelCompleted)
			{
				Scheduler.Schedule(
					Scheduler.MainThreadIgnoreTimeScale,
					Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(FINISH_SCREEN_DELAY),
					_ => { ContainerManager.Get<IDisplayer>().Display(levelFinishViewData); });
			}
			else
			{
				ContainerManager.Get<IDisplayer>().Display(levelFinishViewData);
			}

			if (ContainerManager.Contains<SceneLoadingView>())
			{
				ContainerManager.Get<SceneLoadingView>().Hide();
			}

			// Hides the currency display shown in StartLevel, found by its type.
			ContainerManager.Get<IDisplayer>().Hide(typeof(global::Common.Economics.ICurrency));

			this.levelSettings.LevelSounds.FinishWork();

			// The Rich achievement needs a total reward strictly above 500.
			if (ContainerManager.Contains<AchievementsManager>() && totalReward > 500)
			{
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Rich, 1);
			}

			Dispose();
		}

		/// <summary>
		/// Reports LevelManager as this item's type to the container.
		/// </summary>
		Type IContainerItem.ItemType
		{
			get { return typeof (LevelManager); }
		}

		/// <summary>
		/// Releases the level. It hides the progress view, switches off the control UI, unhooks the
		/// car and generator events, and disposes the generator, the scheduled and registered
		/// items, and the car.
		/// </summary>
		public void Dispose()
		{
			if (ContainerManager.Contains<IDisplayer>())
			{
				ContainerManager.Get<IDisplayer>().Hide(this.levelProgressViewData);
			}

			if (this.levelSettings.ControlsUI != null)
			{
				// Deactivates the control objects without destroying them.
				this.levelSettings.ControlsUI.ToList().ForEach(o => o.SetActive(false));
			}

			this.carController.DestroyableModel.Destroyed -= OnCarDestroyed;

			if (this.levelGenerator != null)
			{
				this.levelGenerator.ObstacleRemoved -= OnObstacleRemoved;
				this.levelGenerator.ZombieRemoved -= OnZombieRemoved;
				this.levelGenerator.Dispose();
			}

			this.disposables.Dispose();
			this.carController.Dispose();
			this.disposables.Clear();
		}
	}
}
