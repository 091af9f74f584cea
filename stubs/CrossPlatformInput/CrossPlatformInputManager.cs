// Stand-in for Unity Standard Assets' CrossPlatformInput (on-screen joysticks and buttons): state set by a run.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> held = new HashSet<string>();
        // Up flags: false = set, not yet seen by a step; true = seen, cleared after LateUpdate.
        private static readonly Dictionary<string, bool> ups = new Dictionary<string, bool>();

        static CrossPlatformInputManager()
        {
            EngineLoop.Updating += () => Mark(ups);
            EngineLoop.LateUpdating += () => Sweep(ups);
            EngineLoop.Resetting += () =>
            {
                axes.Clear();
                held.Clear();
                ups.Clear();
            };
        }

        public static float GetAxis(string name) => axes.TryGetValue(name, out var value) ? value : 0f;

        public static bool GetButton(string name) => held.Contains(name);

        public static bool GetButtonUp(string name) => ups.ContainsKey(name);

        /// <summary>Stand-in: the axis keeps this value until set again.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        /// <summary>Stand-in: presses the button (held until SetButtonUp).</summary>
        public static void SetButtonDown(string name) => held.Add(name);

        /// <summary>Stand-in: releases the button (GetButtonUp for the coming step).</summary>
        public static void SetButtonUp(string name)
        {
            held.Remove(name);
            ups[name] = false;
        }

        private static void Mark(Dictionary<string, bool> flags)
        {
            foreach (var key in new List<string>(flags.Keys))
            {
                flags[key] = true;
            }
        }

        private static void Sweep(Dictionary<string, bool> flags)
        {
            foreach (var key in new List<string>(flags.Keys))
            {
                if (flags[key])
                {
                    flags.Remove(key);
                }
            }
        }
    }
}
