/*
 * Copies a target's position onto this object on each tick of a given observable, or every frame
 * when none is given. Init replaces any earlier subscription, and Deinit and OnDestroy end it.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public class SimpleFollowComponent : MonoBehaviour
    {
        [SerializeField]
        private Transform target;

        private IDisposable updater;
        private Vector3 currentVelocity;

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(Transform target, UniRx.IObservable<long> observable)
        {
            this.target = target;

            if (updater != null)
            {
                updater.Dispose();
            }

            // Null selects the per-frame update stream, so callers may pass another UniRx stream
            // to change when the copy happens.
            if (observable == null)
            {
                observable = Observable.EveryGameObjectUpdate();
            }

            updater = observable.Subscribe((_) =>
            {
                DoUpdate();
            });
        }

        public virtual void Deinit()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
        }

        private void DoUpdate()
        {
            // When the target is missing or destroyed, the object stays where it last was.
            if (target == null)
            {
                return;
            }

            transform.position = target.position;
        }
    }
}
