/*
 * On a physical collision, asks the AccelerationManager to decelerate the other object by a fixed
 * percentage. Init stores the percentage, fetches the manager from the container if it is
 * registered, and enables the reaction. Deinit disables it.
 */
using Common.AccelerationSystem;
using UnityEngine;

namespace Common.Components
{
    public sealed class DecelerationTrigger : MonoBehaviour
    {
        [SerializeField]
        private float decelerationPercentage;

        [SerializeField]
        private bool inited;

        private AccelerationManager accelerationManager;

        public void Init(float decelerationPercentage)
        {
            this.decelerationPercentage = decelerationPercentage;

            if (Container.ContainerManager.Contains<AccelerationManager>())
            {
                accelerationManager = Container.ContainerManager.Get<AccelerationManager>();
            }

            inited = true;
        }

        public void Deinit()
        {
            inited = false;
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Before Init, or without a registered manager, collisions do nothing.
            if (!inited || accelerationManager == null)
            {
                return;
            }

            accelerationManager.Decelerate(collision.transform, decelerationPercentage);
        }
    }
}
