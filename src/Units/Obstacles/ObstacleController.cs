/*
 * Ties a cloned ObstacleModel to its spawned GameObject. The constructor subscribes to the model's
 * Destroyed event and adds a DecelerationTrigger initialised with the model's deceleration. It
 * then registers the obstacle with the container's DestroyableManager under the object's
 * transform. When the model reports destruction, OnDestroyed raises PreRemoved, deregisters the
 * obstacle and destroys the GameObject, in that order.
 */
using System;
using Common.Components;
using Common.DamageSystem;
using Container;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Units.Obstacles
{
    /// <summary>
    /// An obstacle on the road: slows the car that hits it and breaks under the car's impact
    /// damage, raising PreRemoved.
    /// </summary>
    public sealed class ObstacleController : IDestroyableController
    {
        public event Action<ObstacleController> PreRemoved = delegate { };

        private readonly ObstacleModel obstacleModel;
        private readonly GameObject obstacleObject;

        public ObstacleController(ObstacleModel obstacleModel, GameObject obstacleObject)
        {
            this.obstacleModel = obstacleModel;
            this.obstacleObject = obstacleObject;

            obstacleModel.Destroyed += OnDestroyed;
            obstacleObject.AddComponent<DecelerationTrigger>().Init(obstacleModel.Deceleration);

            ContainerManager.Get<DestroyableManager>().RegisterDestroyable(this, obstacleObject.transform);
        }

        public int Points { get { return obstacleModel.Points; } }

        public string DestructionEffectId { get { return obstacleModel.ObstacleName; } }

        #region IDestroyableController implementation

        public bool IsImmortal { get { return false; } }

        public IDestroyableModel DestroyableModel { get { return obstacleModel; } }

        #endregion

        public Transform GetTransform()
        {
            return obstacleObject.transform;
        }

        private void OnDestroyed()
        {
            // This is raised before deregistering and destroying, so handlers can still read
            // Points, DestructionEffectId and the live transform.
            PreRemoved(this);

            ContainerManager.Get<DestroyableManager>().DeregisterDestroyable(this);

            Object.Destroy(obstacleObject);
        }
    }
}
