/*
 * Keeps a two-way registry between scene Transforms and their acceleration controllers, so a
 * controller can be found from its Transform and removed by the controller alone. Accelerate and
 * Decelerate scale the controller's current speed by a fraction and send the resulting absolute
 * speed back to that same controller. Register and Deregister keep both dictionaries in step, and
 * the accelerationController field is only a scratch slot that each lookup resets.
 */
using System;
using System.Collections.Generic;
using Container;
using UnityEngine;

namespace Common.AccelerationSystem
{
    public sealed class AccelerationManager : IContainerItem, IDisposable
    {
        /// <summary>
        /// Receives the out value of each TryGetValue call; it is cleared at the start of every
        /// lookup and read only within that same call.
        /// </summary>
        private IAccelerationController accelerationController;
        
        /// <summary>
        /// Forward map; paired with the reverse map below, it holds exactly one entry per
        /// registered transform/controller pair.
        /// </summary>
        private readonly IDictionary<Transform, IAccelerationController> accelerationControllers;
        /// <summary>
        /// Reverse map, which lets DeregisterAccelerationController find the transform from the
        /// controller alone.
        /// </summary>
        private readonly IDictionary<IAccelerationController, Transform> accelerationTransforms;

        public AccelerationManager()
        {
            accelerationControllers = new Dictionary<Transform, IAccelerationController>();
            accelerationTransforms = new Dictionary<IAccelerationController, Transform>();
        }
        
        // Public methods
        //
        public bool CheckRegistered(Transform target)
        {
            // The null check comes first because Dictionary.ContainsKey throws on a null key.
            return target != null && accelerationControllers.ContainsKey(target);
        }
        
        public bool TryGetAccelerationModel(Transform target, out IAccelerationModel accelerationModel)
        {
            accelerationController = null;

            if (accelerationControllers.TryGetValue(target, out accelerationController))
            {
                accelerationModel = accelerationController.AccelerationModel;
                return true;
            }

            accelerationModel = null;
            return false;
        }
        
        public void Accelerate(Transform target, float accelerationPercentage)
        {
            if (target == null)
            {
                return;
            }
            
            accelerationController = null;
            
            if (accelerationControllers.TryGetValue(target, out accelerationController))
            {
                // Passes an absolute target speed, not a delta: a CurrentSpeed of 10 with a
                // percentage of 0.2 requests 12.
                accelerationController.Accelerate
                  (accelerationController.AccelerationModel.CurrentSpeed + accelerationController.AccelerationModel.CurrentSpeed * accelerationPercentage);
            }
        }

        public void Decelerate(Transform target, float accelerationPercentage)
        {
            if (target == null)
            {
                return;
            }
           
            accelerationController = null;
            
            if (accelerationControllers.TryGetValue(target, out accelerationController))
            {
                // A CurrentSpeed of 10 with 0.2 requests 8; a percentage of 1 requests 0, and
                // anything above 1 yields a negative speed, which is passed on unchanged.
                accelerationController.Accelerate
                    (accelerationController.AccelerationModel.CurrentSpeed - accelerationController.AccelerationModel.CurrentSpeed * accelerationPercentage);
            }
        }

        /// <summary>
        /// Re-registering a transform replaces its controller in both maps, so deregistering the old
        /// controller later leaves the new mapping in place.
        /// </summary>
        public void RegisterAccelerationController(IAccelerationController accelerationController, Transform target)
        {
            if (accelerationControllers.ContainsKey(target))
            {
                // Must run before the overwrite below, because after it the old controller can no
                // longer be read from the forward map.
                accelerationTransforms.Remove(accelerationControllers[target]);
            }
            accelerationControllers[target] = accelerationController;
            accelerationTransforms[accelerationController] = target;
        }

        public void DeregisterAccelerationController(IAccelerationController accelerationController)
        {
            // Unknown controllers are ignored, and that includes ones already displaced by a later
            // registration of their transform.
            if (!accelerationTransforms.ContainsKey(accelerationController))
            {
                return;
            }
           
            var target = accelerationTransforms[accelerationController];
            
            // Both entries are removed, so the pair stays consistent and CheckRegistered returns
            // false for the transform afterwards.
            accelerationControllers.Remove(target);
            accelerationTransforms.Remove(accelerationController);
        }
        
        // Interface methods
        //
        Type IContainerItem.ItemType
        {
            // The manager is keyed in the container by its own concrete type.
            get { return typeof(AccelerationManager); }
        }

        void IDisposable.Dispose()
        {
        }
    }
}
