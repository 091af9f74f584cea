// Stand-in for UnityEngine (Unity engine): Unity's serialization rule, as used by Instantiate and Resources.Load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

#pragma warning disable SYSLIB0050 // Unity's rule reads [Serializable] and [NonSerialized]

namespace UnityEngine
{
    internal static class Ser
    {
        static readonly Assembly stub = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> bases = new HashSet<Type>
        {
            typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform),
        };
        static Dictionary<string, List<Type>> names;
        static int assemblyCount;

        /// <summary>Public and [SerializeField] instance fields, base classes' private ones included (stand-in types: all
        /// their fields); never readonly, [NonSerialized] or delegate fields, never properties.</summary>
        internal static FieldInfo[] Fields(Type t)
        {
            if (fields.TryGetValue(t, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var c = t; c != null && !bases.Contains(c); c = c.BaseType)
                list.InsertRange(0, c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (c.Assembly == stub || f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
            return fields[t] = list.ToArray();
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as int[][] or List<int[]> count as serializable here, though
            // Unity's serializer does not serialize them.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.Assembly == stub || (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static object Create(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Deep copy by the serialization rule; references to objects in <paramref name="map"/> go to their copies.</summary>
        internal static object Copy(object v, Dictionary<Object, Object> map, int depth = 0)
        {
            switch (v)
            {
                // A null plain-class field stays null in the copy. Unity's serializer stores a
                // null custom-class field as a new default instance, so Unity's copy would hold an
                // object.
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return v;
                case Array a:
                    var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return r;
            }
            var t = v.GetType();
            // Past nesting depth 10 the value itself is returned, so deeper objects are shared
            // with the original. Unity's serializer stops at its depth limit of 10 instead.
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal) || depth > 10) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(Copy(x, map, depth + 1));
                return l;
            }
            var c = Create(t);
            CopyFields(v, c, map, depth + 1);
            return c;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
                if (f.DeclaringType.Assembly == stub || Serializable(f.FieldType)) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        /// <summary>Full name (nested types with '+' or '.') or a short name unique across the loaded assemblies.</summary>
        internal static Type FindType(string name)
        {
            if (name == "GameObject") return typeof(GameObject);
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            if (names == null || asms.Length != assemblyCount) Index(asms);
            if (!names.TryGetValue(name, out var l)) throw new FormatException("Unknown type '" + name + "'");
            if (l.Count > 1) throw new FormatException("Ambiguous type name '" + name + "': " + string.Join(", ", l.Select(x => x.FullName)));
            return l[0];
        }

        static void Index(Assembly[] asms)
        {
            assemblyCount = asms.Length;
            names = new Dictionary<string, List<Type>>();
            foreach (var a in asms)
            {
                var an = a.GetName().Name;
                if (a.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an.StartsWith("xunit") || an.StartsWith("Newtonsoft")
                    || an == "mscorlib" || an == "netstandard") continue;
                Type[] ts;
                try { ts = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in ts)
                {
                    if (t.FullName == null || t.Name.StartsWith("<")) continue;
                    Add(t.FullName, t);
                    Add(t.FullName.Replace('+', '.'), t);
                    Add(t.Name, t);
                }
            }
        }

        static void Add(string key, Type t)
        {
            if (!names.TryGetValue(key, out var l)) names[key] = l = new List<Type>();
            if (!l.Contains(t)) l.Add(t);
        }

        internal static object Read(JToken tok, Type type, object existing, GameObject prefab)
        {
            if (tok.Type == JTokenType.Null) return type.IsValueType ? existing ?? Create(type) : null;
            if (Nullable.GetUnderlyingType(type) is Type u) return Read(tok, u, null, prefab);
            if (typeof(Object).IsAssignableFrom(type))
                return tok is JObject jo ? Convert(Resources.CreateAsset(jo, "", null), null, type) : Reference((string)tok, type, prefab);
            if (type == typeof(string)) return (string)tok;
            if (type.IsEnum) return tok.Type == JTokenType.String ? Enum.Parse(type, (string)tok, true) : Enum.ToObject(type, (long)tok);
            if (type.IsPrimitive || type == typeof(decimal)) return tok.ToObject(type);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = ((JArray)tok).Select(x => Read(x, et, null, prefab)).ToList();
                IList r = type.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(type);
                for (var i = 0; i < items.Count; i++)
                    if (type.IsArray) r[i] = items[i];
                    else r.Add(items[i]);
                return r;
            }
            if (tok is JObject o)
            {
                var t = o["$type"] != null ? FindType((string)o["$type"]) : type;
                var target = existing != null && existing.GetType() == t ? existing : Create(t);
                Fill(target, o, prefab);
                return target;
            }
            return tok.ToObject(type);
        }

        /// <summary>Sets the serialized fields named in <paramref name="jo"/>; missing keys keep the initializers' values.</summary>
        internal static void Fill(object target, JObject jo, GameObject prefab)
        {
            var fs = Fields(target.GetType());
            foreach (var p in jo.Properties())
            {
                if (p.Name == "$type") continue;
                var f = fs.LastOrDefault(x => x.Name == p.Name);
                try
                {
                    if (f != null) f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target), prefab));
                    else if (target is Object o && p.Name == "name") o.name = (string)p.Value;
                    else if (target is Behaviour b && p.Name == "enabled") b.on = (bool)p.Value;
                    else Debug.LogWarning("Resources: " + target.GetType().FullName + " has no serialized field '" + p.Name + "'");
                }
                catch (Exception e)
                {
                    throw new FormatException(target.GetType().Name + "." + p.Name + ": " + e.Message, e);
                }
            }
        }

        /// <summary>"Path" = Resources.Load(path); "#child/path" = an object of the same prefab; ":Type" picks a component.</summary>
        static Object Reference(string s, Type type, GameObject prefab)
        {
            if (string.IsNullOrEmpty(s)) return null;
            var colon = s.LastIndexOf(':');
            var comp = colon >= 0 ? FindType(s.Substring(colon + 1)) : null;
            var path = colon >= 0 ? s.Substring(0, colon) : s;
            Object found;
            if (path.StartsWith("#"))
            {
                if (prefab is null) throw new FormatException("'" + s + "': '#' references work only inside a prefab");
                found = prefab.transform.Find(path.Substring(1))?.gameObject;
            }
            else found = Resources.Load(path);
            var r = Convert(found, comp, type);
            if (r is null) Debug.LogWarning("Resources: reference '" + s + "' gives no " + type.Name);
            return r;
        }

        internal static Object Convert(Object o, Type comp, Type type)
        {
            if (o is null) return null;
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (comp != null) o = g?.GetComponent(comp);
            if (o is null || type.IsInstanceOfType(o)) return o;
            if (g is null) return null;
            return type == typeof(GameObject) ? g : g.GetComponent(type);
        }
    }

    internal static class Cloner
    {
        /// <summary>A GameObject (or a component's GameObject) is copied with its children and their components'
        /// serialized fields; references inside the copied hierarchy go to the copies; Awake/OnEnable run on the copy.</summary>
        internal static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)Ser.Create(original.GetType());
                Ser.CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    EngineLoop.Send(copy, "Awake");
                    EngineLoop.Send(copy, "OnEnable");
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = Tree(src, map, pairs);
            root.name = src.name + "(Clone)";
            var rt = root.transform;
            rt.lp = src.transform.position;
            rt.lr = src.transform.rotation;
            foreach (var (s, d) in pairs) Ser.CopyFields(s, d, map);
            EngineLoop.Sync(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject Tree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name) { active = src.active, layer = src.layer };
            var st = src.transform;
            if (st is RectTransform) pairs.Add((st, g.EnsureRect()));
            var t = g.transform;
            t.lp = st.lp;
            t.lr = st.lr;
            t.ls = st.ls;
            map[src] = g;
            map[st] = t;
            foreach (var c in src.components.Skip(1))
            {
                var n = g.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).on = b.on;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var k in st.kids)
            {
                var kt = Tree(k.gameObject, map, pairs).transform;
                kt.par = t;
                t.kids.Add(kt);
            }
            return g;
        }
    }
}
