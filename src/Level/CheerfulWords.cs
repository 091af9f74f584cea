/*
 * Counts kills one call at a time and looks the new count up in the serialized word list. A match
 * raises CheerfulWordCreated with the word's text and color. ForceHide only raises Hided for its
 * listeners.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Level
{
    /// <summary>
    /// Raises a cheering word when the level's kill count reaches one of the listed counts.
    /// </summary>
    public sealed class CheerfulWords : MonoBehaviour
    {
        [Serializable]
        public sealed class CheerfulWord
        {
            public int Kills;
            public string Word;
            public Color Color;
        }

        [SerializeField]
        private CheerfulWord[] words;

        private int killedZombies;

        public event Action<string, Color> CheerfulWordCreated = delegate { };
        public event Action Hided = delegate { };

        public void IncreaseKilledZombie()
        {
            killedZombies++;
            // Example: with words at 5 and 10 kills, the 5th call raises the first word and calls
            // 6 to 9 raise nothing. If two entries share a count, only the first listed is used.
            // The count is never reset here.
            var word = words.FirstOrDefault(w => w.Kills == killedZombies);

            if (word != null)
            {
                CheerfulWordCreated(word.Word, word.Color);
            }
        }

        public void ForceHide()
        {
            Hided();
        }
    }
}
