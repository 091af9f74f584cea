using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Effects
{
    /// <summary>
    /// Plays effects (particles, sounds) by id from the prefabs set in the inspector.
    /// </summary>
    public sealed class EffectsSystem : MonoBehaviour
    {
        [SerializeField]
        private List<Effect> effects = new List<Effect>();

        public void Play(string effectId)
        {
            PlayAtPosition(effectId, transform.position);
        }

        /// <summary>
        /// An id without an effect does nothing.
        /// </summary>
        public void PlayAtPosition(string effectId, Vector3 position)
        {
            var effect = effects.Find(e => e.Id == effectId);
            if (effect == null)
            {
                return;
            }

            Instantiate(effect.Prefab).transform.position = position;
        }

        [Serializable]
        public sealed class Effect
        {
            public string Id;
            public GameObject Prefab;
        }
    }
}
