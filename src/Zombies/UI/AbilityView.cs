/*
 * Draws one upgradable ability: its price, a row of grade points, and an upgrade icon that is
 * dimmed when the player cannot afford the next level. Show derives the next level from the
 * model's current grade. The pointer handlers use that level either to animate a refusal or to
 * call AbilitiesView.Grade, raising Upgraded on success so the owning panel can refresh and redraw
 * this view.
 */
using Common.Economics;
using Common.GUI;
using DG.Tweening;
using System;
using Units.Abilities;
using UnityEngine;
using Zombies.Application;

namespace Zombies.UI
{
	public sealed class AbilityView : BaseTargetViewer<AbilityModel>
	{
		[SerializeField]
		private AbilitiesTypes abilityType;
		[SerializeField]
		private CurrencyView currencyView;
		[SerializeField]
		private CurrencyView globalCurrency;
		[SerializeField]
		private UnityEngine.UI.Image[] gradePoints;
		[SerializeField]
		private Sprite gradedPointSprite;
		[SerializeField]
		private Sprite currentPointSprite;
		[SerializeField]
		private Sprite closedPointSprite;
		[SerializeField]
		private Sprite availableAbilitySprite;
		[SerializeField]
		private Sprite unavailableAbilitySprite;
		[SerializeField]
		private UnityEngine.UI.Image gradeIcon;
		[SerializeField]
		private CanvasGroup canvasGroup;
		[SerializeField]
		private GameObject indicator;
		[SerializeField]
		private Vector3 unavailableScale;

		[Header("Shake settings")]
		[SerializeField]
		private float duration = 0.1f;
		[SerializeField]
		private float strength = 0.1f;
		[SerializeField]
		private int vibrato = 10;
		[SerializeField]
		private float randomneess = 10;

		/// <summary>
		/// Starts as an empty delegate, so upgraded() can be invoked without a null check even when
		/// nobody has subscribed.
		/// </summary>
		private Action upgraded = () => { };
		private AbilityGradeLevel nextAbilityLevel;

		public event Action Upgraded
		{
			add { upgraded += value; }
			remove { upgraded -= value; }
		}

		public AbilitiesTypes AbilityType => abilityType;

		public override void Show(AbilityModel target)
		{
			base.Show(target);
			nextAbilityLevel = null;

			// The next level is the entry at index CurrentGradeLevel. It stays null once every
			// level is bought, which selects the fully-upgraded branch below.
			if (Target.CurrentGradeLevel < Target.GradeLevels.Length)
			{
				nextAbilityLevel = Target.GradeLevels[Target.CurrentGradeLevel];
				currencyView.Show(new SoftCurrency(nextAbilityLevel.Price));
			}

			// Points below the current grade are drawn as graded and points above it as closed.
			// The point at index CurrentGradeLevel is left for the block below. With grade 2 and
			// five points, points 0 and 1 are graded and points 3 and 4 are closed.
			for (var i = 0; i < gradePoints.Length; i++)
			{
				if (Target.CurrentGradeLevel > i)
					gradePoints[i].sprite = gradedPointSprite;
				else if (Target.CurrentGradeLevel < i)
					gradePoints[i].sprite = closedPointSprite;
			}

			if (nextAbilityLevel != null)
			{
				var isActive = AbilitiesView.GetGradeButtonActivity(nextAbilityLevel.Price);
				canvasGroup.alpha = isActive ? 1f : 0.5f;
				indicator.SetActive(isActive);
				gradeIcon.sprite = isActive ? availableAbilitySprite : unavailableAbilitySprite;
				// Points use zero-based indices, so GradeLevel is reduced by one.
				gradePoints[nextAbilityLevel.GradeLevel - 1].sprite = isActive ? currentPointSprite : closedPointSprite;
			}
			else
			{
				canvasGroup.alpha = 1f;
				gradeIcon.sprite = availableAbilitySprite;
				currencyView.Hide();
				indicator.SetActive(false);
			}
		}

		public void OnPointerDown()
		{
			// When the ability is fully upgraded, a shake replaces the upgrade.
			if (nextAbilityLevel == null)
			{
				gradeIcon.transform.DOShakeScale(duration, strength, vibrato, randomneess);
				return;
			}

			var isActive = AbilitiesView.GetGradeButtonActivity(nextAbilityLevel.Price);

			if (!isActive)
			{
				gradeIcon.transform.DOScale(unavailableScale, duration);
				globalCurrency.PlayAnimations();
			}
			else
			{
				// Only a successful Grade notifies listeners. A shrink in either branch stays
				// until OnPointerUp scales the icon back to one.
				if (AbilitiesView.Grade(abilityType, nextAbilityLevel.Price))
					upgraded();
				else
					gradeIcon.transform.DOScale(unavailableScale, duration);
			}
		}

		public void OnPointerUp()
		{
			gradeIcon.transform.DOScale(Vector3.one, duration);
		}
	}
}
