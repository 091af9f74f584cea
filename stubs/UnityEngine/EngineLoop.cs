// Stand-in for Unity's player loop (not part of Unity's API): the host and the tests step frames through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Raised each step after MonoBehaviour.Update: UniRx streams, coroutines and schedules, then tweens.</summary>
        public static event Action Updating;

        /// <summary>Raised each step after LateUpdate: UniRx late streams.</summary>
        public static event Action LateUpdating;

        /// <summary>Raised by Reset so plug-in stand-ins drop their state; handlers stay registered.</summary>
        public static event Action Resetting;

        /// <summary>Exceptions thrown by messages (Awake, Update, OnTriggerEnter...) and service answers: logged like Unity, and kept here.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(int frame, Action action)> nextStep = new List<(int, Action)>();
        internal static bool inStep;
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>One frame: Time; Start; Update; video; Updating; physics; LateUpdate; LateUpdating; OnGUI;
        /// destroys; scene loads.</summary>
        public static void Step(float deltaTime)
        {
            inStep = true;
            try
            {
                Time.Advance(deltaTime);
                foreach (var b in Running()) if (b.running && !b.started) { b.started = true; Send(b, "Start"); }
                foreach (var b in Running()) if (b.running && b.started) Send(b, "Update");
                foreach (var v in Running().OfType<VideoPlayer>()) v.Advance(Time.unscaledDeltaTime);
                var due = nextStep.FindAll(n => n.frame < Time.frameCount);
                nextStep.RemoveAll(n => n.frame < Time.frameCount);
                foreach (var n in due)
                {
                    try { n.action(); } catch (Exception e) { Report(e); }
                }
                Updating?.Invoke();
                // Physics runs once per step, after Update, with the frame's scaled deltaTime, and
                // FixedUpdate is never sent; Unity steps physics on a fixed timestep before
                // Update.
                Physics(Time.deltaTime);
                foreach (var b in Running()) if (b.running && b.started) Send(b, "LateUpdate");
                LateUpdating?.Invoke();
                GUILayout.DrawnLabels.Clear();
                // OnGUI is sent once per step here, while Unity calls it several times per frame,
                // at least once for layout and once for repaint.
                foreach (var b in Running()) if (b.running) Send(b, "OnGUI");
                ProcessDestroys();
                SceneManager.Process();
                Input.EndFrame();
            }
            finally
            {
                inStep = false;
            }
        }

        /// <summary>Destroys every object at once without messages and puts the engine back to its start state.</summary>
        public static void Reset()
        {
            foreach (var g in objects)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            objects.Clear();
            doomed.Clear();
            nextStep.Clear();
            contacts.Clear();
            Exceptions.Clear();
            SceneManager.ResetState();
            Time.ResetState();
            Input.ResetState();
            GUI.ResetState();
            PlayerPrefs.Drop();
            Resources.Clear();
            Social.Active = null;
            Random.InitState(Random.DefaultSeed);
            Application.ResetState();
            Debug.isDebugBuild = true;
            AudioListener.volume = 1f;
            Resetting?.Invoke();
        }

        /// <summary>Runs the action in the step after the one that asked (the next step when asked between steps), before
        /// Updating; the services' stand-ins answer through it. Reset drops it.</summary>
        public static void RunNextStep(Action action) => nextStep.Add((Time.frameCount, action));

        /// <summary>Sends OnApplicationFocus(focus) to every active behaviour.</summary>
        public static void SetApplicationFocus(bool focus)
        {
            foreach (var b in Running()) Send(b, "OnApplicationFocus", focus);
        }

        static List<Behaviour> Running()
        {
            var r = new List<Behaviour>();
            foreach (var g in objects) foreach (var c in g.components) if (c is Behaviour b && b.running) r.Add(b);
            return r;
        }

        /// <summary>Calls a message on a MonoBehaviour or ScriptableObject if its class (or a base) declares it.</summary>
        internal static void Send(object target, string message, object arg = null)
        {
            if (!(target is MonoBehaviour) && !(target is ScriptableObject)) return;
            var t = target.GetType();
            if (!methods.TryGetValue((t, message), out var m))
            {
                for (var c = t; m == null && c != null && c.Namespace?.StartsWith("UnityEngine") != true; c = c.BaseType)
                    m = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
                methods[(t, message)] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Awake on first activation, then OnEnable / OnDisable as the behaviour's active-and-enabled state changes.</summary>
        internal static void SyncComponent(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken && c.gameObject.Live)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            var want = b.on && !b.destroyed && c.gameObject.Live;
            if (want == b.running) return;
            b.running = want;
            Send(b, want ? "OnEnable" : "OnDisable");
        }

        internal static void Sync(GameObject g)
        {
            foreach (var c in g.components.ToArray()) SyncComponent(c);
            foreach (var k in g.transform.kids.ToArray()) Sync(k.gameObject);
        }

        internal static void QueueDestroy(Object o)
        {
            if (o is null || o.destroyed || o.doomed) return;
            o.doomed = true;
            doomed.Add(o);
        }

        static void ProcessDestroys()
        {
            for (var n = 0; n < 10 && doomed.Count > 0; n++)
            {
                var due = doomed.ToArray();
                doomed.Clear();
                foreach (var d in due) DestroyNow(d, true);
            }
        }

        /// <summary>A GameObject goes with its children: OnDisable on all, then OnDestroy on all; a component alone.</summary>
        internal static void DestroyNow(Object o, bool messages)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                Collect(g, all);
                var bs = all.SelectMany(x => x.components.OfType<Behaviour>()).ToArray();
                if (messages)
                {
                    foreach (var b in bs) if (b.running) { b.running = false; Send(b, "OnDisable"); }
                    foreach (var b in bs) if (b.awoken) Send(b, "OnDestroy");
                }
                g.transform.par?.kids.Remove(g.transform);
                foreach (var x in all)
                {
                    x.destroyed = true;
                    foreach (var c in x.components) c.destroyed = true;
                }
                objects.RemoveAll(x => x.destroyed);
            }
            else if (o is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            }
            else if (o is Component c)
            {
                if (messages && c is Behaviour b)
                {
                    if (b.running) { b.running = false; Send(b, "OnDisable"); }
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (var k in g.transform.kids) Collect(k.gameObject, all);
        }

        /// <summary>Bodies move by velocity; overlapping spheres (one side with a Rigidbody) get trigger or collision messages.</summary>
        static void Physics(float dt)
        {
            var cols = new List<Collider>();
            foreach (var g in objects.ToArray())
            {
                if (!g.Live) continue;
                foreach (var c in g.components)
                {
                    if (c is Rigidbody rb && !rb.isKinematic) rb.transform.position += rb.velocity * dt;
                    else if (c is Collider col) cols.Add(col);
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < cols.Count; i++)
            {
                for (var j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra is null && rb is null) || (!(ra is null) && ReferenceEquals(ra, rb))) continue;
                    // Every collider counts as a sphere of WorldRadius around its transform
                    // position, unlike Unity, which tests each collider's own shape.
                    if (Vector3.Distance(a.transform.position, b.transform.position) < a.WorldRadius + b.WorldRadius) now.Add((a, b));
                }
            }
            var live = new HashSet<Collider>(cols);
            foreach (var (a, b) in contacts)
                if (!now.Contains((a, b)) && live.Contains(a) && live.Contains(b)) Contact(a, b, "Exit");
            foreach (var (a, b) in now)
            {
                if (!a.gameObject.Live || !b.gameObject.Live) continue;
                Contact(a, b, contacts.Contains((a, b)) ? "Stay" : "Enter");
            }
            contacts = now;
        }

        static void Contact(Collider a, Collider b, string phase)
        {
            var trigger = a.isTrigger || b.isTrigger;
            Notify(a, b, phase, trigger);
            Notify(b, a, phase, trigger);
        }

        static void Notify(Collider self, Collider other, string phase, bool trigger)
        {
            var msg = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object arg = trigger ? (object)other : new Collision(other);
            var g = self.gameObject;
            SendAll(g, msg, arg);
            var body = self.attachedRigidbody;
            if (!(body is null) && !ReferenceEquals(body.gameObject, g)) SendAll(body.gameObject, msg, arg);
        }

        static void SendAll(GameObject g, string msg, object arg)
        {
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour m && m.awoken && !m.destroyed) Send(m, msg, arg);
        }
    }
}
