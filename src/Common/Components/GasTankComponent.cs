/*
 * Counts a fuel amount down by elapsed seconds every frame and reports the remainder while it is
 * positive. Once it reaches zero or below, it stops itself and raises FuelRunOut. Init sets both
 * the full and the current amount and restarts the countdown.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public class GasTankComponent : MonoBehaviour
    {
        public event Action FuelRunOut = () => { };

        public event Action<float> FuelCapacityChanged = (_) => { };

        public float FullFuelCapacity { get; private set; }

        protected float fuelCapacity;

        private IDisposable updater;

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(float fuelCapacity)
        {
            this.fuelCapacity = fuelCapacity;

            FullFuelCapacity = fuelCapacity;

            if (updater != null)
            {
                updater.Dispose();
            }

            updater = Observable.EveryGameObjectUpdate().Subscribe((_) =>
            {
                DecreaseFuelCapacity();
            });
        }

        public virtual void Deinit()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
        }

        private void DecreaseFuelCapacity()
        {
            // Fuel is measured in seconds of game time: an amount of 30 lasts about 30 seconds.
            fuelCapacity -= Time.deltaTime;

            if (fuelCapacity > 0)
            {
                FuelCapacityChanged(fuelCapacity);
            }
            else
            {
                // Stopping first ends the countdown, so FuelRunOut is raised once unless a handler
                // calls Init again.
                Deinit();
                FuelRunOut();
            }
        }
    }
}
