// Stand-in for UnityEngine (Unity engine): objects, game objects, components and their lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objectName = "";
        internal bool destroyed, doomed;

        public virtual string name { get => objectName; set => objectName = value; }
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o is Object u ? this == u : o == null && destroyed);
        public override int GetHashCode() => id;

        /// <summary>Unity's "fake null": a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        /// <summary>Takes effect at the end of the step (OnDisable, OnDestroy, then it equals null).</summary>
        public static void Destroy(Object obj) => EngineLoop.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj, true);

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            // The whole hierarchy under the target's root is marked, with no warning, even when
            // the target is a child object. Unity applies DontDestroyOnLoad only to root
            // GameObjects or components on them, and warns otherwise.
            if (!(g is null)) GameObject.SetKeep(g.transform.root, true);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var g in EngineLoop.objects.ToArray())
            {
                if (!g.Live) continue;
                if (g is T t) r.Add(t);
                foreach (var c in g.components) if (c is T tc) r.Add(tc);
            }
            return r.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool active = true, asset, keep;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            Attach(tr = new Transform());
            if (!asset) EngineLoop.objects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted here. Unity allows only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (tr.parent is null || tr.parent.gameObject.activeInHierarchy);

        /// <summary>In a scene (not a Resources prefab), active in the hierarchy and not destroyed.</summary>
        internal bool Live => !asset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.Sync(this);
        }

        /// <summary>
        /// Only a whole-name match is found. Unity reads a name that contains '/' as a path through
        /// the hierarchy, which this stub does not do.
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.objects.FirstOrDefault(g => g.Live && g.name == name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the components named by [RequireComponent] first; Awake, then OnEnable if active.</summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            if (type == typeof(RectTransform)) return EnsureRect();
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) is null) AddComponent(rc.m_Type0);
            var c = AddRaw(type);
            EngineLoop.SyncComponent(c);
            return c;
        }

        /// <summary>Creates and attaches a component without any message.</summary>
        internal Component AddRaw(Type type)
        {
            if (type == typeof(Transform)) return tr;
            if (type == typeof(RectTransform) || typeof(UIBehaviour).IsAssignableFrom(type)) EnsureRect();
            if (type == typeof(RectTransform)) return tr;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        /// <summary>Swaps the Transform for a RectTransform with the same values and place in the hierarchy.</summary>
        internal RectTransform EnsureRect()
        {
            if (tr is RectTransform rt) return rt;
            var old = tr;
            rt = new RectTransform { go = this, par = old.par, lp = old.lp, lr = old.lr, ls = old.ls };
            rt.kids.AddRange(old.kids);
            foreach (var k in rt.kids) k.par = rt;
            if (!(old.par is null)) old.par.kids[old.par.kids.IndexOf(old)] = rt;
            components[0] = rt;
            tr = rt;
            old.destroyed = true;
            return rt;
        }

        internal static void SetKeep(Transform t, bool keep)
        {
            t.gameObject.keep = keep;
            foreach (var k in t.kids) SetKeep(k, keep);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, includeInactive, r);
            return r.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> r)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            r.AddRange(g.components.OfType<T>());
            foreach (var k in g.tr.kids) Collect(k.gameObject, includeInactive, r);
        }

        public T GetComponentInParent<T>()
        {
            // The walk goes up through inactive parents too. Unity's GetComponentInParent()
            // without includeInactive returns components only from active GameObjects.
            for (var t = tr; !(t is null); t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go is null ? base.name : go.name; set { if (go is null) base.name = value; else go.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool on = true, awoken, started, running;

        /// <summary>Toggling it on an active object sends OnEnable / OnDisable.</summary>
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                EngineLoop.SyncComponent(this);
            }
        }
    }

    /// <summary>Messages (Awake, OnEnable, Start, Update, ...) are found by reflection, private and inherited ones included.</summary>
    public class MonoBehaviour : Behaviour
    {
    }

    public enum Space { World, Self }

    /// <summary>Local values are the source of truth; world values go through the parent chain.</summary>
    public class Transform : Component, System.Collections.IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 position { get => par is null ? lp : par.TransformPoint(lp); set => lp = par is null ? value : par.InverseTransformPoint(value); }
        public Quaternion rotation { get => par is null ? lr : par.rotation * lr; set => lr = (par is null ? value : Quaternion.Inverse(par.rotation) * value).normalized; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => par is null ? ls : Vector3.Scale(par.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Transform parent { get => par; set => SetParent(value); }
        public Transform root => par is null ? this : par.root;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public System.Collections.IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        Vector3 ToParent(Vector3 p) => lp + lr * Vector3.Scale(ls, p);
        public Vector3 TransformPoint(Vector3 p) => par is null ? ToParent(p) : par.TransformPoint(ToParent(p));
        public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(lr) * ((par is null ? p : par.InverseTransformPoint(p)) - lp), ls);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);

        /// <summary>Local axes, like Unity's default Space.Self.</summary>
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = lr * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        /// <summary>Path of child names separated by '/'.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.kids.FirstOrDefault(k => k.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; !(t is null); t = t.par) if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public int GetSiblingIndex() => par is null ? 0 : par.kids.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (par is null) return;
            par.kids.Remove(this);
            par.kids.Insert(Mathf.Clamp(index, 0, par.kids.Count), this);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>null detaches; worldPositionStays keeps world position, rotation and (roughly) scale.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;
            if (ReferenceEquals(p, par) || (!(p is null) && p.IsChildOf(this))) return;
            Vector3 wp = position, ws = lossyScale;
            var wr = rotation;
            par?.kids.Remove(this);
            par = p;
            if (!(p is null))
            {
                p.kids.Add(this);
                GameObject.SetKeep(this, p.root.gameObject.keep);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p is null ? ws : Div(ws, p.lossyScale);
            }
            EngineLoop.Sync(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 sizeDelta;
    }
}
