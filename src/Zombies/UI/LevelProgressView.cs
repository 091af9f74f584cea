/*
 * Animates the in-level progress bar. Show writes the current and next level numbers and starts a
 * per-frame update. If PlayerPrefs holds cached progress for this same level, it also places a
 * marker where the last attempt ended. Each unpaused frame adds the speed fraction times frame
 * time to a running distance, fills the bar by its ratio to the level distance, moves the car icon
 * near the bar's end and writes the percentage back to the shared data object. Reaching the level
 * distance calls OnComplete and stops the updates.
 */
namespace Zombies.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    using UniRx;

    using Common.GUI;
    using Common.AccelerationSystem;
    using Common.Serialization;

    /// <summary>
    /// Represents gui representation of level progress.
    /// </summary>
    public sealed class LevelProgressView : BaseTargetViewer<LevelProgressView.LevelProgressViewData>
    {
        [SerializeField]
        private Image carIcon;

        [SerializeField]
        private Image carDistance;

        [SerializeField]
        private RectTransform cachedProgressIcon;

        [SerializeField]
        private Image progress;

        [SerializeField]
        private Text currrentValueText;

        [SerializeField]
        private Text targetValueText;

        [SerializeField]
        private GameObject levelCompleteSprite;

        /// <summary>
        /// Per-frame subscription started in Show; disposed on completion, in Hide and in
        /// OnDestroy.
        /// </summary>
        private System.IDisposable updater;

        /// <summary>
        /// Accumulated distance in speed-fraction seconds: one unit per second at maximum speed.
        /// </summary>
        private float distance;

        /// <summary>
        /// The running distance as a fraction of LevelDistance, used both as the bar fill and for
        /// the percentage.
        /// </summary>
        private float viewDistance;

        private Vector2 carIconStartPosition;

        public const string CACHED_PROGRESS_KEY = "cached_progress";

        protected override void Awake()
        {
            base.Awake();
            carIconStartPosition = carIcon.rectTransform.localPosition;
        }

        /// <summary>
        /// Unity's OnDestroy callback.
        /// Calls when the scene was been destroying.
        /// </summary>
        protected override void OnDestroy()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
            base.OnDestroy();
        }

        public override void Show(LevelProgressViewData target)
        {
            base.Show(target);
            distance = Time.deltaTime;
            // Pads single-digit levels with a zero: level 7 shows "07" with target "08", and level
            // 9's target shows "10".
            currrentValueText.text = string.Format(Target.CurrentLevel >= 10 ? "{0}" : "0{0}", Target.CurrentLevel);
            targetValueText.text = string.Format((Target.CurrentLevel + 1) >= 10 ? "{0}" : "0{0}", Target.CurrentLevel + 1);
            var cachedData = PlayerPrefs.GetString(CACHED_PROGRESS_KEY, string.Empty);           
            updater = Observable.EveryGameObjectUpdate().Subscribe(_ =>
            {
                DoUpdate();
            });
            if (!string.IsNullOrEmpty(cachedData))
            {
                CachedProgressData data = JsonSerializer.Deserialize<CachedProgressData>(cachedData);
                if (data != null && data.Level == Target.CurrentLevel)
                {
                    cachedProgressIcon.gameObject.SetActive(true);
                    // Marker x is the car icon's start plus the bar width scaled by the cached
                    // percentage: a 400-wide bar at 25 percent places it 100 units right of the
                    // start.
                    cachedProgressIcon.localPosition = new Vector2(carIconStartPosition.x + progress.rectTransform.sizeDelta.x * data.Progress / 100, cachedProgressIcon.localPosition.y);
                    // Returns early so the marker stays visible; every other path hides it.
                    return;
                }               
            }
            cachedProgressIcon.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
        }

        private void DoUpdate()
        {
            if (Target.IsPaused)
            {
                return;
            }
            // At half of maximum speed, one second adds 0.5 to the distance.
            float speedFraction = Target.AccelerationModel.CurrentSpeed / Target.AccelerationModel.MaxSpeed;           
            distance += (speedFraction * Time.deltaTime);
            viewDistance = distance / Target.LevelDistance;
            progress.fillAmount = viewDistance;
            var progressSizeDelta = progress.rectTransform.sizeDelta;
            // The left side works out to the bar width times (1 - viewDistance), the unfilled
            // width. The car icon moves only once that is no more than carDistance's width, and
            // then its right edge follows the fill edge.
            if (progressSizeDelta.x - progress.rectTransform.sizeDelta.x * viewDistance <= carDistance.rectTransform.sizeDelta.x)
            {                
                var x = carIconStartPosition.x + progress.rectTransform.sizeDelta.x * viewDistance - carIcon.rectTransform.sizeDelta.x;
                carIcon.rectTransform.localPosition = new Vector2(x, carIcon.rectTransform.localPosition.y);
            }
            // On completion the view sets progress to 100, calls OnComplete, stops updates and
            // swaps the target label for the completion sprite.
            if (distance >= Target.LevelDistance)
            {
                distance = 1;                
                Target.CurrentProgress = 100;
                Target.OnComplete();
                updater.Dispose();
                levelCompleteSprite.gameObject.SetActive(true);
                targetValueText.gameObject.SetActive(false);
            }
            Target.CurrentProgress = (int)(viewDistance * 100);
        }

        #region INSTANCE TYPES

        /// <summary>
        /// Represents viewer's data.
        /// </summary>
        public sealed class LevelProgressViewData
        {
            public readonly uint CurrentLevel;

            /// <summary>
            /// When set, DoUpdate skips the frame entirely, so progress does not advance.
            /// </summary>
            public bool IsPaused
            {
                get;
                set;
            }

            public readonly IAccelerationModel AccelerationModel;

            public readonly float LevelDistance;

            public readonly System.Action OnComplete;

            /// <summary>
            /// Written by the view on each unpaused frame as a whole percentage.
            /// </summary>
            public float CurrentProgress
            {
                get;
                set;
            }

            public LevelProgressViewData(
                uint currentLevel,
                IAccelerationModel accelerationModel,
                float levelDistance,
                System.Action onComplete)
            {
                CurrentLevel = currentLevel;
                AccelerationModel = accelerationModel;
                LevelDistance = levelDistance;
                OnComplete = onComplete;
            }
        }

        #endregion
    }
}
