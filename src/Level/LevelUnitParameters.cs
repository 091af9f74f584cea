/*
 * One spawn entry: a unit name, a count and a delay.
 */
using System;

namespace Level
{
    [Serializable]
    public sealed class LevelUnitParameters
    {
        public string Name;
        public int Count;
        public float SpawDelay;
    }
}
