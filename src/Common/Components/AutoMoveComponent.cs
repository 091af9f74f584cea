using System;
using Common.AccelerationSystem;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    /// <summary>
    /// Drives the body forward at the model's current speed every frame.
    /// </summary>
    public sealed class AutoMoveComponent : MoveComponent
    {
        private IDisposable updater;

        public override void Init(Rigidbody objectRigidbody, IAccelerationModel accelerationModel, Vector2 direction)
        {
            base.Init(objectRigidbody, accelerationModel, direction);

            if (updater != null)
            {
                updater.Dispose();
            }

            updater = Observable.EveryGameObjectUpdate().Subscribe(_ =>
            {
                objectRigidbody.velocity = transform.forward * accelerationModel.CurrentSpeed;
            });
        }

        /// <summary>
        /// Stops the body too, so a disposed car stands still until it is driven again.
        /// </summary>
        public override void Deinit()
        {
            base.Deinit();

            if (updater != null)
            {
                updater.Dispose();
                updater = null;
            }

            if (objectRigidbody != null)
            {
                objectRigidbody.velocity = Vector3.zero;
            }
        }
    }
}
