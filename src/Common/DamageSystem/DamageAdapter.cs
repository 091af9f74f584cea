/*
 * Scales damage by the relative velocity of two transforms, using speeds from the container's
 * AccelerationManager. If the manager or either transform's acceleration model is missing, damage
 * passes through unchanged.
 */
using System;
using Common.AccelerationSystem;
using Container;
using UnityEngine;

namespace Common.DamageSystem
{
    public sealed class DamageAdapter
    {
        public DamageAdapter()
        {

        }

        public float AdaptBySpeed(Transform target, Transform destroyer, float damage)
        {
            if (!ContainerManager.Contains<AccelerationManager>())
                return damage;

            IAccelerationModel targetAccelerationModel = null;
            if (!ContainerManager.Get<AccelerationManager>().TryGetAccelerationModel(target, out targetAccelerationModel))
                return damage;

            IAccelerationModel destroyerAccelerationModel = null;
            if (!ContainerManager.Get<AccelerationManager>().TryGetAccelerationModel(destroyer, out destroyerAccelerationModel))
                return damage;

            // Head-on at speed 10 each gives a magnitude of 20, multiplying damage by 20. Equal
            // speed in the same direction gives zero.
            damage *= (target.forward * targetAccelerationModel.CurrentSpeed - destroyer.forward * destroyerAccelerationModel.CurrentSpeed).magnitude;

            return damage;
        }
    }
}
