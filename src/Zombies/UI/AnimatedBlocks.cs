/*
 * Pops the children of several UI blocks into view one after another using scale tweens. Prepare
 * collapses them to zero so nothing shows before Show runs.
 */
using DG.Tweening;
using UnityEngine;

namespace Zombies.UI
{
	public sealed class AnimatedBlocks : MonoBehaviour
	{
		[SerializeField]
		private Transform[] animatedBlocks;
		[SerializeField]
		private float blocksAnimationDelay = 0.05f;
		[SerializeField]
		private float blocksAnimationDuration = 0.1f;


		public void Prepare()
		{
			for (int i = 0; i < animatedBlocks.Length; i++)
			{
				var block = animatedBlocks[i];

				for (int z = 0; z < block.childCount; z++)
				{
					var child = block.GetChild(z);
					child.transform.localScale = Vector3.zero;
				}
			}
		}

		public void Show()
		{
			for (int i = 0; i < animatedBlocks.Length; i++)
			{
				var block = animatedBlocks[i];

				for (int z = 0; z < block.childCount; z++)
				{
					var child = block.GetChild(z);
					child.transform.localScale = Vector3.zero;
					// The delay grows with both the block index and the child index: with a 0.05
					// step, child 2 of block 1 starts after 0.15 seconds. SetUpdate(true) runs the
					// tween on unscaled time, so it still plays when timeScale is zero.
					child.transform.DOScale(Vector3.one, blocksAnimationDuration)
						.SetDelay(i * blocksAnimationDelay + z * blocksAnimationDelay)
						.SetUpdate(true)
						.SetEase(Ease.Linear);
				}
			}
		}
	}
}
