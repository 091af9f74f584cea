/*
 * Moves this object to a local height of depth while the followed transform's yaw changes by at
 * least angle degrees between late updates, and eases it back to its local origin otherwise.
 * Enabling starts this for carTransform when one is assigned; otherwise Init must supply the
 * target. Subclasses replace SmoothTilt and share the target and last-angle state.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public class TrailComponent : MonoBehaviour
    {
        [SerializeField]
        protected Transform carTransform;

        [SerializeField]
        protected float depth = 1.8f;

        [SerializeField]
        protected float angle = 2f;

        [SerializeField]
        protected float smooth = 10f;

        protected Transform targetTransform;

        private IDisposable updater;

        /// <summary>
        /// Init does not reset this value, so the first frame compares against yaw 0 and may count
        /// as a sharp turn.
        /// </summary>
        protected Vector3 lastAngle = Vector3.zero;

        protected virtual void OnEnable()
        {
            if (carTransform != null)
            {
                Init(carTransform);
            }
        }

        protected virtual void OnDisable()
        {
            Deinit();
        }

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(Transform targetTransform)
        {
            this.targetTransform = targetTransform;

            if (updater != null)
            {
                updater.Dispose();
            }

            updater = Observable.EveryLateUpdate().Subscribe((_) =>
            {
                SmoothTilt();
            });
        }

        public virtual void Deinit()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
        }

        protected virtual void SmoothTilt()
        {
            // DeltaAngle gives the shortest signed difference, so a change from 359 to 1 counts as
            // 2 degrees.
            float yawDelta = Mathf.DeltaAngle(targetTransform.localEulerAngles.y, lastAngle.y);

            // The threshold is per frame: with angle 2, a steady turn of 100 degrees per second
            // passes only on frames of at least 0.02 s.
            if (Mathf.Abs(yawDelta) >= angle)
            {
                // A lerp factor of smooth 10 times 0.02 s covers 20 percent of the gap to depth
                // per frame.
                transform.localPosition = Vector3.Lerp(transform.localPosition,
                    new Vector3(0f, depth, 0f), Time.deltaTime * smooth);
            }
            else
            {
                transform.localPosition = Vector3.Lerp(transform.localPosition,
                    Vector3.zero, Time.deltaTime * smooth);
            }

            lastAngle = targetTransform.localEulerAngles;
        }
    }
}
