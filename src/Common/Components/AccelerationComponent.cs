/*
 * Ramps a speed up on each frame. Init stores the start speed, the top speed and the rate, then
 * subscribes DoUpdate to every game-object update through UniRx. Each tick raises SpeedChanged
 * with the new, clamped speed. The subscription lasts until Deinit is called or the object is
 * destroyed.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    /// <summary>
    /// Raises the speed by accelerationSpeed per second from Init until it reaches the max.
    /// </summary>
    public sealed class AccelerationComponent : MonoBehaviour
    {
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check.
        /// </summary>
        public event Action AccelerationComplete = delegate { };
        public event Action<float> SpeedChanged = delegate { };

        private float currentSpeed;
        private float maxSpeed;
        private float accelerationSpeed;

        private IDisposable updater;

        private void OnDestroy()
        {
            Deinit();
        }

        public void Init(float currentSpeed, float maxSpeed, float accelerationSpeed)
        {
            this.currentSpeed = currentSpeed;
            this.maxSpeed = maxSpeed;
            this.accelerationSpeed = accelerationSpeed;

            // Disposes any earlier subscription, so calling Init again replaces the ramp instead
            // of running two at once.
            Deinit();
            updater = Observable.EveryGameObjectUpdate().Subscribe(_ => DoUpdate());
        }

        public void Deinit()
        {
            if (updater != null)
            {
                updater.Dispose();
                updater = null;
            }
        }

        private void DoUpdate()
        {
            // Example: at speed 10 with a rate of 5 and a deltaTime of 0.1, the speed becomes
            // 10.5; it is never raised above maxSpeed.
            currentSpeed = Mathf.Min(currentSpeed + accelerationSpeed * Time.deltaTime, maxSpeed);
            SpeedChanged(currentSpeed);

            // Nothing unsubscribes here, so once the speed is at its maximum both events are
            // raised on every frame until Deinit is called.
            if (currentSpeed >= maxSpeed)
            {
                AccelerationComplete();
            }
        }
    }
}
