/*
 * Moves this object toward a target each frame by turning about the world up axis at a limited
 * rate and stepping forward along its own facing. Init stores the target and settings and starts a
 * per-frame subscription, replacing any earlier one. Deinit and OnDestroy stop it.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public class ComplexFollowComponent : MonoBehaviour
    {
        [SerializeField]
        private Transform target;

        [SerializeField]
        private float speed;

        [SerializeField]
        private float turnRate;

        [SerializeField]
        private Rigidbody objectRigidbody;

        private IDisposable updater;

        /// <summary>
        /// This is a squared distance, so the object stops advancing within about 0.707 units (the
        /// square root of 0.5) of the target while it keeps turning.
        /// </summary>
        private const float MIN_SQR_DISTANCE = 0.5f;

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(Transform target, Rigidbody objectRigidbody, float speed, float turnRate)
        {
            this.target = target;
            this.speed = speed;
            this.turnRate = turnRate;
            this.objectRigidbody = objectRigidbody;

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
            if (target == null)
            {
                return;
            }

            Vector3 vectorToTarget = target.position - transform.position;
            // Turn budget in degrees for this frame: turnRate 90 at 0.02 s gives 1.8 degrees.
            float turnThisFrame = turnRate * Time.deltaTime;
            float angleThisFrame = Vector3.Angle(vectorToTarget, transform.forward);

            if (angleThisFrame > turnThisFrame)
            {
                angleThisFrame = turnThisFrame;
            }

            // A positive cross-product y means the target lies to the left, so the rotation is
            // negated. With forward (0,0,1) and the target at (-1,0,0), y is 1, giving a left
            // turn.
            if (Vector3.Cross(vectorToTarget, transform.forward).y > 0)
            {
                angleThisFrame *= -1;
            }

            transform.Rotate(Vector3.up * angleThisFrame);

            if (vectorToTarget.sqrMagnitude < MIN_SQR_DISTANCE)
            {
                return;
            }

            // Movement changes the Transform directly and is scaled by frame time: speed 5 at 0.02
            // s moves 0.1 units.
            transform.position += transform.forward * speed * Time.deltaTime;
        }
    }
}
