/*
 * Keeps this object a fixed distance behind a target along the target's forward axis. Once the
 * target is gone, it keeps moving along its own forward axis at the given speed. Init detaches it
 * from its parent so that the parent's motion no longer carries it.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public class TailComponent : MonoBehaviour
    {
        [SerializeField]
        private float followDistance = 6f;

        private float speed;
        private Transform target;

        private IDisposable updater;

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(Transform target, float speed)
        {
            this.target = target;
            this.speed = speed;

            transform.SetParent(null);

            if (updater != null)
            {
                updater.Dispose();
            }

            updater = Observable.EveryGameObjectUpdate().Subscribe((_) =>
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
            if (target != null)
            {
                // A target at the origin facing +z with followDistance 6 puts this object at (0,
                // 0, -6). The target's rotation is not copied.
                transform.position = target.position - target.forward * followDistance;
            }
            else
            {
                // Unity's overloaded null check also treats a destroyed target as null, which
                // switches the object to coasting.
                transform.position += transform.forward * speed * Time.deltaTime;
            }
        }
    }
}
