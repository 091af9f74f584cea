/*
 * Gives the code that drives the car the prefab's Rigidbody, DriftComponent and TailComponent, all
 * assigned in the Inspector. Dispose only calls Deinit on drift and tail and leaves the objects in
 * place. RemoveObject destroys the tail's GameObject and then the car's own, and Unity carries out
 * both at the end of the frame.
 */
using System.Collections.Generic;
using Common.Components;
using Units.Abilities;
using UnityEngine;

namespace Units.Cars
{
    /// <summary>
    /// The car prefab's scene side: holds its body, drift and tail; it has no art to update.
    /// </summary>
    public sealed class CarView : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody carRigidbody;

        [SerializeField]
        private DriftComponent driftComponent;

        [SerializeField]
        private TailComponent tail;

        public Rigidbody GetRigidbody { get { return carRigidbody; } }

        public DriftComponent GetDriftComponent()
        {
            return driftComponent;
        }

        public TailComponent GetTail()
        {
            return tail;
        }

        public void ApplyAbilities(IEnumerable<AbilityModel> abilities)
        {
        }

        public void OnHealthChanged(float healthPercentage)
        {
        }

        public void OnRevived(float immortalTime, float health)
        {
        }

        public void RemoveObject()
        {
            Destroy(tail.gameObject);
            Destroy(gameObject);
        }

        public void Dispose()
        {
            driftComponent.Deinit();
            tail.Deinit();
        }
    }
}
