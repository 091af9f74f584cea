/*
 * Drives a rigidbody along a fixed direction. Every frame it sets the velocity to that direction
 * times the acceleration model's current speed, so speed changes apply at once. Init clears the
 * velocity, stores the model and replaces any earlier per-frame subscription. Deinit stops the
 * updates and zeroes the velocity.
 */
using Common.AccelerationSystem;
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    [RequireComponent(typeof(Rigidbody))]
    public sealed class DirectedForceComponent : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody unitRigidbody;

        private IAccelerationModel accelerationModel;

        private IDisposable updater;

        private void Awake()
        {
            if (unitRigidbody == null)
            {
                unitRigidbody = GetComponent<Rigidbody>();
            }
        }

        private void OnDestroy()
        {
            Deinit();
        }

        public void Init(IAccelerationModel accelerationModel, Vector3 direction)
        {
            unitRigidbody.velocity = Vector3.zero;
            this.accelerationModel = accelerationModel;

            if (updater != null)
            {
                updater.Dispose();
            }

            updater = Observable.EveryGameObjectUpdate().Subscribe((_) =>
            {
                // The closure captures the direction, so changing it takes another Init call.
                Move(direction);
            });
        }

        public void Deinit()
        {
            if (updater != null)
            {
                updater.Dispose();
            }

            unitRigidbody.velocity = Vector3.zero;
        }

        private void Move(Vector3 direction)
        {
            // A direction that is not unit length also scales the speed: a length of 2 doubles it.
            unitRigidbody.velocity = direction * accelerationModel.CurrentSpeed;
        }
    }
}
