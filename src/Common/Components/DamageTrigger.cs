/*
 * Applies damage through the DestroyableManager when this object's collider touches an object
 * registered with that manager, whether the contact is a collision or a trigger. Init sets the
 * amount, the enemy flag and an optional callback, and fetches the manager from the container.
 * Until Init runs, or if no manager was found, contacts are ignored. The amount is first passed
 * through DamageAdapter.AdaptBySpeed with both transforms. The callback fires only when TakeDamage
 * returns true.
 */
using Common.DamageSystem;
using System;
using UnityEngine;

namespace Common.Components
{
    [RequireComponent(typeof(Collider))]
    public sealed class DamageTrigger : MonoBehaviour
    {
        [SerializeField]
        private float damageAmount;

        [SerializeField]
        private bool inited;

        [SerializeField]
        private bool enemy;

        private Action<Transform> onDamageSomething;

        private DestroyableManager destroyableManager;
        private readonly DamageAdapter damageAdapter = new DamageAdapter();

        public void Init(float damageAmount, bool enemy, Action<Transform> onDamageSomething = null)
        {
            this.damageAmount = damageAmount;
            this.enemy = enemy;
            this.onDamageSomething = onDamageSomething;
            inited = true;

            // The manager lookup is optional. When the manager is absent, the component still
            // counts as inited, but every contact returns early.
            if (Container.ContainerManager.Contains<DestroyableManager>())
            {
                destroyableManager = Container.ContainerManager.Get<DestroyableManager>();
            }
        }


        public void Deinit()
        {
            inited = false;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!inited || destroyableManager == null)
            {
                return;
            }

            // Only registered transforms can take damage, and others are skipped before any amount
            // is adapted.
            if (!destroyableManager.IsRegistered(collision.transform))
            {
                return;
            }

            var damageResult = destroyableManager.TakeDamage(
                collision.transform,
                damageAdapter.AdaptBySpeed(collision.transform, transform, damageAmount),
                enemy);

            if (damageResult && onDamageSomething != null)
            {
                onDamageSomething(collision.transform);
            }
        }

        /// <summary>
        /// Same steps as OnCollisionEnter, used when either collider is a trigger.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (!inited || destroyableManager == null)
            {
                return;
            }

            if (!destroyableManager.IsRegistered(other.transform))
            {
                return;
            }

            var damageResult = destroyableManager.TakeDamage(
                other.transform,
                damageAdapter.AdaptBySpeed(other.transform, transform, damageAmount),
                enemy);

            if (damageResult && onDamageSomething != null)
            {
                onDamageSomething(other.transform);
            }
        }
    }
}
