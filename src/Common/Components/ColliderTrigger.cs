/*
 * Forwards trigger enter and exit events of the attached collider to subscribers as the other
 * object's Transform, but only between Init and Deinit. Awake finds the collider if none was
 * assigned and switches it to trigger mode.
 */
using System;
using UnityEngine;

namespace Common.Components
{
    [RequireComponent(typeof(Collider))]
    public sealed class ColliderTrigger : MonoBehaviour
    {
        [SerializeField]
        private bool inited;

        [SerializeField]
        private Collider colliderTrigger;

        /// <summary>
        /// Starts with a no-op handler so Invoke never meets a null delegate, even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<Transform> SomethingEnter = (_) => { };

        public event Action<Transform> SomethingExit = (_) => { };

        private void Awake()
        {
            if (colliderTrigger == null)
            {
                colliderTrigger = GetComponent<Collider>();
            }

            // Without trigger mode, Unity raises collision messages instead and
            // OnTriggerEnter/Exit would never run.
            colliderTrigger.isTrigger = true;
        }

        public void Init()
        {
            inited = true;
        }

        public void Deinit()
        {
            inited = false;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!inited)
            {
                return;
            }

            SomethingEnter.Invoke(other.transform);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!inited)
            {
                return;
            }

            SomethingExit.Invoke(other.transform);
        }
    }
}
