/*
 * Audio preferences stored as JSON by ApplicationManager; full volume, music and sounds on by
 * default.
 */
using System;

namespace Zombies.Application
{
    [Serializable]
    public sealed class ApplicationSettings
    {
        public float Volume = 1f;
        public bool IsMusicOn = true;
        public bool IsSoundsOn = true;
    }
}
