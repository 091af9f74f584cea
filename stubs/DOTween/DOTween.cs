// Stand-in for DOTween (DG.Tweening, a tweening plug-in): linear tweens run on the engine step.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        /// <summary>
        /// Only Linear exists here. DOTween offers many more eases and uses OutQuad by default, so
        /// tweens here move at an even pace where the real ones slow towards the end.
        /// </summary>
        Linear
    }

    public enum LoopType
    {
        Restart,
        /// <summary>
        /// DOTween's LoopType also has Incremental, which is missing here.
        /// </summary>
        Yoyo
    }

    /// <summary>A running tween: waits its delay, captures the start value, then applies progress 0..1 per loop.</summary>
    public abstract class Tween
    {
        // Float step times: a tween of 0.3 s ends on the third 0.1 s step.
        private const float Epsilon = 1e-5f;
        internal object Target;
        internal float Duration;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal bool IndependentUpdate;
        internal TweenCallback OnCompleteCallback;
        internal bool Active = true;
        private bool started;
        private float elapsed;
        private int completedLoops;

        protected Tween(object target, float duration)
        {
            Target = target;
            Duration = duration;
            TweenRunner.Add(this);
        }

        /// <summary>Reads the start value.</summary>
        protected abstract void Begin();

        /// <summary>Sets the value at this progress (0 = start, 1 = end).</summary>
        protected abstract void Apply(float progress);

        internal void Tick(float deltaTime)
        {
            if (TweenRunner.IsDestroyed(Target))
            {
                Active = false;
                return;
            }
            elapsed += deltaTime;
            if (!started)
            {
                if (elapsed < Delay)
                {
                    return;
                }
                elapsed -= Delay;
                started = true;
                Begin();
            }
            var loops = Loops == 0 ? 1 : Loops;
            while (Duration > 0f && elapsed >= Duration - Epsilon && (loops < 0 || completedLoops + 1 < loops))
            {
                elapsed -= Duration;
                completedLoops++;
            }
            if (loops > 0 && completedLoops + 1 >= loops && elapsed >= Duration - Epsilon)
            {
                Complete();
                return;
            }
            ApplyLoop(Duration > 0f ? Math.Max(0f, Math.Min(elapsed / Duration, 1f)) : 1f);
        }

        private void ApplyLoop(float progress) =>
            Apply(LoopType == LoopType.Yoyo && completedLoops % 2 == 1 ? 1f - progress : progress);

        internal void Complete()
        {
            if (!started)
            {
                started = true;
                Begin();
            }
            var loops = Loops == 0 ? 1 : Loops;
            if (loops > 0)
            {
                completedLoops = loops - 1;
            }
            ApplyLoop(1f);
            Active = false;
            OnCompleteCallback?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(object target, float duration) : base(target, duration) { }
    }

    /// <summary>Tweens one value from its start to an end value with a lerp.</summary>
    internal sealed class ValueTweener<TValue> : Tweener
    {
        private readonly Func<TValue> getter;
        private readonly Action<TValue> setter;
        private readonly TValue endValue;
        private readonly Func<TValue, TValue, float, TValue> lerp;
        private TValue startValue;

        public ValueTweener(object target, Func<TValue> getter, Action<TValue> setter, TValue endValue, float duration,
            Func<TValue, TValue, float, TValue> lerp) : base(target, duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.lerp = lerp;
        }

        protected override void Begin() => startValue = getter();

        protected override void Apply(float progress) => setter(lerp(startValue, endValue, progress));
    }

    /// <summary>Random offsets around the start value while running; back at the start value at the end.</summary>
    internal sealed class ShakeTweener : Tweener
    {
        private static readonly System.Random random = new System.Random(1);
        private readonly Transform transform;
        private readonly float strength;
        private Vector3 startValue;

        public ShakeTweener(Transform transform, float duration, float strength) : base(transform, duration)
        {
            this.transform = transform;
            this.strength = strength;
        }

        protected override void Begin() => startValue = transform.localScale;

        protected override void Apply(float progress)
        {
            var amount = strength * (1f - progress);
            transform.localScale = progress >= 1f
                ? startValue
                : startValue + new Vector3(Offset(amount), Offset(amount), Offset(amount));
        }

        private static float Offset(float amount) => (float)(random.NextDouble() * 2.0 - 1.0) * amount;
    }

    /// <summary>A tween without a value: only its time and OnComplete (DOTweenAnimation's timer).</summary>
    internal sealed class TimerTween : Tween
    {
        public TimerTween(object target, float duration) : base(target, duration) { }
        protected override void Begin() { }
        protected override void Apply(float progress) { }
    }

    internal static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenRunner()
        {
            // UniRx registers first, so tweens run after UniRx work in each step.
            UniRx.MainThreadRunner.EnsureRegistered();
            EngineLoop.Updating += OnUpdating;
            EngineLoop.Resetting += tweens.Clear;
        }

        public static void Add(Tween tween) => tweens.Add(tween);

        public static bool IsDestroyed(object o) => o is UnityEngine.Object unityObject && unityObject == null;

        private static void OnUpdating()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (tween.Active)
                {
                    tween.Tick(tween.IndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
            tweens.RemoveAll(t => !t.Active);
        }

        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));

        /// <summary>Euler angles along the shortest way round.</summary>
        public static Vector3 LerpAngles(Vector3 a, Vector3 b, float t) =>
            new Vector3(a.x + Delta(a.x, b.x) * t, a.y + Delta(a.y, b.y) * t, a.z + Delta(a.z, b.z) * t);

        private static float Delta(float from, float to)
        {
            var d = (to - from) % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v),
                endValue, duration, TweenRunner.LerpAngles);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, TweenRunner.Lerp);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localScale.x,
                v => target.localScale = new Vector3(v, target.localScale.y, target.localScale.z), endValue, duration, TweenRunner.Lerp);

        /// <summary>
        /// Vibrato and randomness are ignored here, whereas DOTween uses them to shape the shake.
        /// Here each step adds a fresh offset, drawn from one fixed-seed random source and scaled
        /// by strength, that shrinks linearly to none.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato, float randomness) =>
            new ShakeTweener(target, duration, strength);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.position.x,
                v => target.position = new Vector3(v, target.position.y, target.position.z), endValue, duration, TweenRunner.Lerp);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.z,
                v => target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, v), endValue, duration, TweenRunner.Lerp);

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.volume, v => target.volume = v, endValue, duration, TweenRunner.Lerp);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, TweenRunner.Lerp);
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>True: the tween runs on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.IndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        /// <summary>Every tween of the stand-in is linear.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;

        /// <summary>-1 loops endlessly; Yoyo runs every other loop backwards.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.Loops = loops;
            t.LoopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Kill here takes no complete argument and never calls OnComplete. DOTween's Kill takes an
        /// optional complete flag that finishes the tween first.
        /// </summary>
        public static void Kill(this Tween t) => t.Active = false;
    }
}
