// Stand-in for DOTween (DG.Tweening, a tweening plug-in): the inspector-set animation component, as a timer.
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public float duration = 1f;
        /// <summary>True: runs on unscaled time (the inspector's "Ignore time scale").</summary>
        public bool isIndependentUpdate;
        public UnityEvent onComplete = new UnityEvent();

        private Tween timer;

        /// <summary>Runs the animation's time from the start; onComplete is invoked at its end.</summary>
        public void DORestart()
        {
            DOPause();
            timer = new TimerTween(this, duration).SetUpdate(isIndependentUpdate).OnComplete(() => onComplete?.Invoke());
        }

        public void DOPause()
        {
            timer?.Kill();
            timer = null;
        }
    }
}
