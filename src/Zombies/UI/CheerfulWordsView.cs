/*
 * Shows short pop-up words raised by a CheerfulWords source. Each word scales in, stays for
 * showDelay and scales out, with each scale phase taking half of moveDuration. Subscriptions are
 * made in Show and removed in Hide, including when the source raises Hided.
 */
using Common.GUI;
using DG.Tweening;
using Level;
using UnityEngine;
using UnityEngine.UI;

namespace Zombies.UI
{
	public sealed class CheerfulWordsView : BaseTargetViewer<CheerfulWords>
	{
		[SerializeField]
		private Text wordText;
		[SerializeField]
		private ContentSizeFitter contentSizeFitter;
		[SerializeField]
		private float moveDuration;
		[SerializeField]
		private float showDelay;

		private Tweener tween;

		public override void Show(CheerfulWords target)
		{
			base.Show(target);
			Target.CheerfulWordCreated += OnCheerfulWordCreated;
			Target.Hided += Hide;
		}

		public override void Hide()
		{
			if (Target != null)
			{
				Target.CheerfulWordCreated -= OnCheerfulWordCreated;
				Target.Hided -= Hide;
			}

			base.Hide();
		}

		private void OnCheerfulWordCreated(string word, Color color)
		{
			// A word arriving while another is still animating is dropped, not queued. The tween
			// field is cleared only when the scale-out finishes.
			if (tween != null)
				return;

			wordText.transform.localScale = Vector3.zero;
			wordText.color = color;
			wordText.text = word;
			// The width is fitted first so sizeDelta reflects the new text; the text is then
			// shifted by half that width.
			contentSizeFitter.SetLayoutHorizontal();
			wordText.transform.localPosition = new Vector2(wordText.rectTransform.sizeDelta.x / 2, wordText.transform.localPosition.y);
			tween = wordText.transform.DOScale(Vector3.one, moveDuration / 2f).SetEase(Ease.Linear).OnComplete(OnScaleComplete);
		}

		private void OnScaleComplete()
		{
			tween = wordText.transform.DOScale(Vector3.zero, moveDuration / 2f).SetEase(Ease.Linear).SetDelay(showDelay).OnComplete(OnAnimationComplete);
		}

		private void OnAnimationComplete()
		{
			tween = null;
			wordText.text = string.Empty;
		}
	}
}
