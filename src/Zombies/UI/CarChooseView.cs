/*
 * A car selection carousel. Arrows or swipes move a slot index, and UpdateView slides the
 * container and makes the car in that slot the player's active car. A bought car gets racing and
 * abilities enabled; an unbought one is offered for purchase. The chosen CarView is moved forward
 * and broadcast as CarChanged, which the abilities panel listens to. A completed purchase marks
 * the car bought, refreshes the view, saves the account and reports achievements.
 */
using Analytic;
using Common.Achievements;
using Common.Economics;
using Common.Extensions;
using Container;
using Common.GUI;
using Common.Purchases;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using Units.Cars;
using UnityEngine;
using Zombies.Application;
using Common.EventsSystem;

namespace Zombies.UI
{
	public sealed class CarChooseView : BaseViewer
	{
		[SerializeField]
		private CarView[] cars;
		[SerializeField]
		private UnityEngine.UI.Button raceButton;
		[SerializeField]
		private Transform carsContainer;
		[SerializeField]
		private GameObject leftArrow;
		[SerializeField]
		private GameObject rightArrow;
		[SerializeField]
		private SwipeArea swipeArea;
		[SerializeField]
		private PurchaseView purchaseView;
		[SerializeField]
		private AbilitiesView abilitiesView;
		[SerializeField]
		private float step;
		[SerializeField]
		private float moveDuration;
		[SerializeField]
		private float zDistance;

		private int current;
		/// <summary>
		/// Maps a carousel slot to a one-based car number. Slot current reads
		/// viewersIndexes[current], and that number minus one indexes both the account's car list
		/// and the cars array.
		/// </summary>
		private readonly int[] viewersIndexes = new int[] { 1, 2, 6, 7, 4, 11, 13, 5, 9, 12, 10, 3 , 8};

		private CarModel targetCar;
		private CarView activeViewer;

		private void OnEnable()
		{
			Time.timeScale = 1;

			if (ContainerManager.Contains<ApplicationManager>())
			{
				var carModels = ContainerManager.Get<ApplicationManager>().PlayerAccount.Cars;
				var activeCar = ContainerManager.Get<ApplicationManager>().PlayerAccount.ActiveCar;
				// This is the inverse of the slot mapping: an active car at list index 5 becomes
				// number 6, which is found at slot 2.
				current = viewersIndexes.IndexOf(carModels.Select(c => c.CarId).IndexOf(activeCar.CarId) + 1);

				for (var i = 0; i < this.cars.Length; i++)
				{
					// View i is paired with the model whose id is "0" followed by i + 1, so view 2
					// gets the abilities of car "03".
					var car = carModels.FirstOrDefault(c => c.CarId == $"0{i + 1}");

					if (car != null)
						this.cars[i].ApplyAbilities(car.Abilities);
				}

				// Forced, so the carousel jumps to the active car on opening without sliding.
				UpdateView(true);
			}

			swipeArea.SwipeDetected += OnSwipeDetected;
			purchaseView.Purchased += OnCarUnlocked;
		}

		private void OnDisable()
		{
			swipeArea.SwipeDetected -= OnSwipeDetected;
			purchaseView.Purchased -= OnCarUnlocked;
		}

		protected override void OnDestroy()
		{
			if (targetCar != null)
				AnalyticsSender.LogEvent(AnalyticsEvents.SkinUsed, AnalyticsParameters.SkinId, targetCar.CarName);

			base.OnDestroy();
		}

		public void OnLeftArrowClicked()
		{
			current--;

			// Clamped at the ends without a refresh, so pressing past the first car does nothing.
			if (current < 0)
			{
				current = 0;
				return;
			}

			UpdateView();
		}

		public void OnRightArrowClicked()
		{
			current++;

			if (current >= cars.Length)
			{
				current = cars.Length - 1;
				return;
			}

			UpdateView();
		}

		private void OnSwipeDetected(SwipeArea.SwipeDirection direction)
		{
			// A left swipe acts as the right arrow, and a right swipe acts as the left arrow.
			if (direction == SwipeArea.SwipeDirection.Left)
				OnRightArrowClicked();

			if (direction == SwipeArea.SwipeDirection.Right)
				OnLeftArrowClicked();
		}

		private void UpdateView(bool forceUpdate = false)
		{
			// A zero duration when forced, so the container jumps straight to the slot.
			carsContainer.transform.DOMoveX(-current * step, moveDuration * (forceUpdate ? 0f : 1f));

			if (ContainerManager.Contains<ApplicationManager>())
			{
				var carModels = ContainerManager.Get<ApplicationManager>().PlayerAccount.Cars;
				targetCar = carModels.ElementAtOrDefault(viewersIndexes[current] - 1);

				if (targetCar != null)
				{
					ContainerManager.Get<ApplicationManager>().PlayerAccount.SetActiveCar(targetCar);
					raceButton.gameObject.SetActive(targetCar.Bought);
					abilitiesView.gameObject.SetActive(targetCar.Bought);

					if (targetCar.Bought)
					{
						purchaseView.Hide();
					}
					else if (ContainerManager.Contains<IStoreManager>())
					{
						// The USD price from the car model is only a fallback. If the store knows
						// the product, it is replaced by the store's localized price and currency,
						// and the item id comes from the product instead of GetStoreId.
						var price = new RealMoneyCurrency(targetCar.RMPrice, "USD");
						var currencies = new List<ICurrency> { new SoftCurrency((int)targetCar.Price) };
						currencies.Add(price);

						var storeManager = ContainerManager.Get<IStoreManager>();
						var product = storeManager.GetProduct(targetCar.CarId);
						var info = new StoreItemInfo();

						if (product != null)
						{
							currencies.Remove(price);
							currencies.Add(new RealMoneyCurrency((float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode));
							info.ItemId = product.definition.storeSpecificId;
						}
						else
						{
							info.ItemId = ContainerManager.Get<IStoreManager>().GetStoreId(targetCar.CarId);
						}

						var storeItem = new StoreItem(currencies, info, null, false, false);

						// A product the store already holds a receipt for is marked bought and the
						// view runs again. The second pass takes the bought branch, so the
						// purchase panel is hidden and the rest of this call is skipped.
						if (product != null && product.hasReceipt)
						{
							targetCar.Bought = true;
							UpdateView();
							return;
						}
						else
						{
							purchaseView.Show(storeItem);
						}
					}
				}
			}

			// The previous viewer is pushed back to zDistance and the new one is brought to z
			// zero.
			if (activeViewer != null)
				activeViewer.transform.DOLocalMoveZ(zDistance, moveDuration);

			activeViewer = cars[viewersIndexes[current] - 1];
			activeViewer.transform.DOLocalMoveZ(0f, moveDuration);
			EventHolder<GlobalEvents>.Dispatcher.Broadcast(GlobalEvents.CarChanged, activeViewer);
		}

		private void OnCarUnlocked()
		{
			if (targetCar != null)
			{
				targetCar.Bought = true;
				AnalyticsSender.LogEvent(AnalyticsEvents.SkinUnlocked, AnalyticsParameters.SkinId, targetCar.CarName);
			}

			// Refreshing after the Bought flag is set hides the purchase panel and enables racing.
			// Saving afterwards stores the new flag.
			UpdateView();

			if (ContainerManager.Contains<ApplicationManager>())
				ContainerManager.Get<ApplicationManager>().SavePlayerAccount();

			if (ContainerManager.Contains<AchievementsManager>())
			{
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.Racer, 1);
				ContainerManager.Get<AchievementsManager>().ReportProgress(AchievementsNames.RoadHog, 1);
			}
		}
	}
}
