// Stand-in for UnityEngine (Unity engine): Resources.Load over a "Resources" folder, ScriptableObject and TextAsset.
//
// Resources.Load(path) reads <AppContext.BaseDirectory>/Resources/<path>.<ext>:
// - .txt, .csv, .bytes (any extension but .json): a TextAsset.
// - .json without "$type" at the top: a TextAsset as well.
// - .json with "$type": an asset of that type, named after the file:
//   {"$type": "<full type name, or a short name unique across the loaded assemblies>", "<field>": <value>, ...}
//   Fields follow Unity's rule: public and [SerializeField] instance fields (base classes' private ones too), never
//   properties; stand-in types (Collider, AudioSource, ...) take all their fields by name (e.g. "radius", "isTrigger").
//   Values: numbers, strings, bools, enums (name or number), arrays / List<T>, nested objects ([Serializable] classes
//   and structs: Vector2/3 {"x","y","z"}, Quaternion {"x","y","z","w"}, Color {"r","g","b","a"}); a nested object may
//   carry its own "$type". Missing keys keep the field initializer's value; unknown keys log a warning.
//   A field of a UnityEngine.Object type takes a string reference: "Some/Path" = Resources.Load("Some/Path") (a table,
//   a prefab, a TextAsset...), "Some/Path:Type" = that component of a loaded prefab; inside a prefab "#<child path>"
//   = an object of the same prefab ("#" the root, "#Body/Tail"), optionally ":<ComponentType>" ("#:Rigidbody");
//   without ":" a Component field takes the first component of its type there, a GameObject field the object.
//   An inline {"$type": ...} object in such a field builds an unnamed asset in place.
// - A prefab: {"$type":"GameObject", "name":"Car", "active":true, "layer":0,
//   "position":{x,y,z}, "eulerAngles":{x,y,z} (or "rotation":{x,y,z,w}), "scale":{x,y,z}   (all local, all optional),
//   "components":[{"$type":"Rigidbody"}, {"$type":"Collider","radius":1,"isTrigger":true}, {"$type":"RectTransform",
//   "sizeDelta":{...}}, {"$type":"Units.Cars.CarView","rigidbody":"#:Rigidbody","enabled":true}],
//   "children":[{"name":"Tail", ...same shape...}]}.
//   The hierarchy is built first, then the components' fields are filled (so "#" references resolve). The prefab is a
//   template outside every scene: no Awake/OnEnable/Update; Instantiate gives a live copy and runs them there.
// ScriptableObject assets get Awake and OnEnable after their fields are filled. Loaded assets are cached per path
// (EngineLoop.Reset clears the cache).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset(string text) { content = text ?? ""; }

        internal TextAsset(byte[] bytes)
        {
            content = new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
        }

        public string text => content;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var cached) && cached) return cached;
            var file = FindFile(path);
            if (file == null) return null;
            var name = Path.GetFileNameWithoutExtension(file);
            if (file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                var tok = JToken.Parse(File.ReadAllText(file));
                if (tok is JObject jo && jo["$type"] != null)
                {
                    try { return CreateAsset(jo, name, path); }
                    catch (Exception e) { throw new FormatException("Resources/" + path + ": " + e.Message, e); }
                }
            }
            return cache[path] = new TextAsset(File.ReadAllBytes(file)) { name = name };
        }

        public static T Load<T>(string path) where T : Object => Ser.Convert(Load(path), null, typeof(T)) as T;
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();

        static string FindFile(string path)
        {
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Where(f => !f.EndsWith(".meta")).ToArray();
            return files.FirstOrDefault(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) ?? files.FirstOrDefault();
        }

        internal static void Clear() => cache.Clear();

        internal static Object CreateAsset(JObject jo, string name, string cacheKey)
        {
            var type = Ser.FindType((string)jo["$type"]);
            if (type == typeof(GameObject)) return BuildPrefab(jo, name, cacheKey);
            var o = (Object)Ser.Create(type);
            o.name = name;
            if (cacheKey != null) cache[cacheKey] = o;
            Ser.Fill(o, jo, null);
            if (o is ScriptableObject)
            {
                EngineLoop.Send(o, "Awake");
                EngineLoop.Send(o, "OnEnable");
            }
            return o;
        }

        static GameObject BuildPrefab(JObject jo, string name, string cacheKey)
        {
            var pending = new List<(Component, JObject)>();
            var root = Node(jo, null, pending, name);
            if (cacheKey != null) cache[cacheKey] = root;
            foreach (var (c, cj) in pending) Ser.Fill(c, cj, root);
            return root;
        }

        static GameObject Node(JObject jo, Transform parent, List<(Component, JObject)> pending, string defaultName)
        {
            var g = new GameObject((string)jo["name"] ?? defaultName, true)
            {
                active = (bool?)jo["active"] ?? true, layer = (int?)jo["layer"] ?? 0,
            };
            var t = g.transform;
            if (jo["position"] is JObject p) t.lp = (Vector3)Ser.Read(p, typeof(Vector3), null, null);
            if (jo["eulerAngles"] is JObject e) t.lr = Quaternion.Euler((Vector3)Ser.Read(e, typeof(Vector3), null, null));
            if (jo["rotation"] is JObject r) t.lr = (Quaternion)Ser.Read(r, typeof(Quaternion), null, null);
            if (jo["scale"] is JObject s) t.ls = (Vector3)Ser.Read(s, typeof(Vector3), null, null);
            foreach (var cj in jo["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                pending.Add((g.AddRaw(Ser.FindType((string)cj["$type"])), cj));
            if (!(parent is null))
            {
                g.transform.par = parent;
                parent.kids.Add(g.transform);
            }
            foreach (var cj in jo["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>()) Node(cj, g.transform, pending, "GameObject");
            return g;
        }
    }
}
