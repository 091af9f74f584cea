/*
 * Calls a callback every frame while a target is within attackDistance of this object, between
 * Init and Deinit. Deinit also drops the target and the callback. The check repeats each frame, so
 * the callback fires again on every frame the target stays in range, not only on entry.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public sealed class TargetTrigger : MonoBehaviour
    {
        private float attackDistance = 10f;

        private Transform target;
        private Action onTargetDetected;

        private IDisposable updater;

        public void Init(Transform target, float attackDistance, Action onTargetDetected)
        {
            this.target = target;
            this.attackDistance = attackDistance;
            this.onTargetDetected = onTargetDetected;

            if (updater != null)
            {
                updater.Dispose();
            }

            updater = Observable.EveryGameObjectUpdate().Subscribe((_) =>
            {
                DoUpdate();
            });
        }

        public void Deinit()
        {
            target = null;
            onTargetDetected = null;

            if (updater != null)
            {
                updater.Dispose();
            }
        }

        private void OnDestroy()
        {
            Deinit();
        }

        private void DoUpdate()
        {
            if (target == null)
            {
                return;
            }

            // Comparing squares avoids a square root. A distance of 10 gives 100, so a target
            // offset by (6, 0, 8), with squared distance 100, counts as in range.
            if (attackDistance * attackDistance >= (target.position - transform.position).sqrMagnitude)
            {
                if (onTargetDetected != null)
                {
                    onTargetDetected();
                }
            }
        }
    }
}
