// Stand-in for Unity's editor asset loading: text assets, views (.prefab files) and blank art placeholders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        internal static readonly Dictionary<(string, Type), UnityEngine.Object> cache = new Dictionary<(string, Type), UnityEngine.Object>();

        // assetPath is like "Assets/GameMain/DataTables/Scene.txt", read from the build output.
        public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
        {
            var key = (assetPath, type);
            if (cache.TryGetValue(key, out var asset) && asset != null) return asset;
            // Paths are resolved under the program's base directory, where Unity resolves them
            // against the project folder.
            string file = Path.Combine(AppContext.BaseDirectory, assetPath);
            string ext = Path.GetExtension(assetPath).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(assetPath);
            if (ext == ".txt")
            {
                // The requested type is not checked for .txt and .prefab paths, so a TextAsset or
                // a root GameObject comes back whatever type was asked; Unity gives null when the
                // asset at the path is not of that type.
                asset = File.Exists(file) ? new TextAsset(File.ReadAllBytes(file)) { name = name } : null;
            }
            else if (ext == ".prefab")
            {
                // A .prefab file here holds the indented text format that ViewReader parses, not
                // Unity's serialized prefab data.
                asset = File.Exists(file) ? ViewReader.Read(File.ReadAllLines(file), assetPath) : null;
            }
            else
            {
                // Any other extension gives a new blank object even when no file exists at the
                // path, where Unity gives null for a path with no asset.
                asset = Placeholder(type, ext, name);
            }
            if (asset != null) cache[key] = asset;
            return asset;
        }

        private static UnityEngine.Object Placeholder(Type type, string ext, string name)
        {
            if (type == null || type.IsAbstract || !typeof(UnityEngine.Object).IsAssignableFrom(type)
                || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                type = ext switch
                {
                    ".png" => typeof(Sprite),
                    ".mat" => typeof(Material),
                    ".ttf" => typeof(Font),
                    _ => typeof(UnityEngine.Object),
                };
            }
            var placeholder = (UnityEngine.Object)Activator.CreateInstance(type, true);
            placeholder.name = name;
            return placeholder;
        }
    }

    // Reads a view: one object per line, two spaces of indent per level, the first line the root; after the
    // name come settings (pos=x,y,z  inactive) and components (Type or Type(field=value, ...)).
    // Serialized fields bind by name to the first descendant-or-self with that name. An event setting names a
    // tween id of the view to restart, or Type.Method to call on the first component of that type in the view.
    internal static class ViewReader
    {
        private static readonly string[] Namespaces = { "UnityEngine", "UnityEngine.UI", "DG.Tweening", "BurgerIdle" };

        internal static GameObject Read(string[] lines, string assetPath)
        {
            var parsed = new List<(int depth, List<string> tokens)>();
            foreach (var raw in lines)
            {
                string line = raw.TrimEnd();
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int indent = line.Length - line.TrimStart(' ').Length;
                parsed.Add((indent / 2, Tokenize(line.Trim())));
            }
            if (parsed.Count == 0) throw new InvalidDataException("Empty view " + assetPath);

            bool rect = parsed.Any(p => p.tokens.Skip(1).Any(t => IsUiType(FindType(ComponentName(t)))));
            var stack = new List<GameObject>();
            var events = new List<(UnityEventBase evt, string id, GameObject owner)>();
            GameObject root = null;
            foreach (var (depth, tokens) in parsed)
            {
                var go = new GameObject(tokens[0], rect, true);
                if (depth == 0)
                {
                    if (root != null) throw new InvalidDataException("Second root in view " + assetPath);
                    root = go;
                }
                else
                {
                    if (depth > stack.Count) throw new InvalidDataException("Bad indent in view " + assetPath + " at " + tokens[0]);
                    var parent = stack[depth - 1].transform;
                    go.transform.m_Parent = parent;
                    parent.children.Add(go.transform);
                }
                stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                foreach (var token in tokens.Skip(1)) Apply(go, token, assetPath, events);
            }

            // Reference fields are filled by matching object names here; in Unity a view's
            // references come only from what was serialized with it, never from names.
            foreach (var c in root.GetComponentsInChildren<Component>(true)) Bind(c);
            foreach (var (evt, id, owner) in events)
            {
                if (id == "GameObject.SetActive(false)")
                {
                    // The object that holds the event is hidden, as a call wired in the inspector with a bool argument.
                    evt.persistent.Add((owner, "SetActive", "false"));
                    continue;
                }
                if (id.Contains('.'))
                {
                    // "Type.Method": a method without arguments on the first component of that type in the view.
                    string typeName = id.Substring(0, id.IndexOf('.')), method = id.Substring(id.IndexOf('.') + 1);
                    var component = root.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.GetType().Name == typeName)
                                    ?? throw new InvalidDataException("No " + typeName + " for " + id + " in view " + assetPath);
                    evt.persistent.Add((component, method, null));
                    continue;
                }
                var target = root.GetComponentsInChildren<DG.Tweening.DOTweenAnimation>(true).FirstOrDefault(a => a.id == id);
                if (target == null) throw new InvalidDataException("No tween with id " + id + " in view " + assetPath);
                evt.persistent.Add((target, nameof(DG.Tweening.DOTweenAnimation.DORestartById), id));
            }
            return root;
        }

        // Splits on whitespace outside parentheses.
        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            int depth = 0, start = -1;
            for (int i = 0; i <= line.Length; i++)
            {
                char ch = i < line.Length ? line[i] : ' ';
                if (ch == '(') depth++;
                if (ch == ')') depth--;
                if (char.IsWhiteSpace(ch) && depth == 0)
                {
                    if (start >= 0) tokens.Add(line.Substring(start, i - start));
                    start = -1;
                }
                else if (start < 0)
                {
                    start = i;
                }
            }
            return tokens;
        }

        private static string ComponentName(string token)
        {
            int p = token.IndexOf('(');
            return p < 0 ? token : token.Substring(0, p);
        }

        private static bool IsUiType(Type t)
        {
            return t != null && (t.Namespace == "UnityEngine.UI" || t == typeof(Canvas) || t == typeof(CanvasGroup));
        }

        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        // The game's assembly is named like its namespace, so it is found even before anything loaded it.
        private static Type FindType(string name)
        {
            if (name.Contains('=') || name == "inactive") return null;
            if (types.TryGetValue(name, out var found)) return found;
            foreach (var ns in Namespaces)
            {
                var candidates = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns + "." + name, false))
                    .Append(ns == "BurgerIdle" ? Type.GetType(ns + "." + name + ", " + ns, false) : null);
                found = candidates.FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t));
                if (found != null) break;
            }
            // A script of the game outside any namespace, as Unity allows.
            found ??= Type.GetType(name + ", BurgerIdle", false) is Type bare && typeof(Component).IsAssignableFrom(bare) ? bare : null;
            return types[name] = found;
        }

        private static void Apply(GameObject go, string token, string assetPath, List<(UnityEventBase, string, GameObject)> events)
        {
            if (token == "inactive")
            {
                go.m_Active = false;
                return;
            }
            if (token.StartsWith("pos="))
            {
                go.transform.localPosition = (Vector3)Convert(token.Substring(4), typeof(Vector3));
                return;
            }
            var type = FindType(ComponentName(token))
                       ?? throw new InvalidDataException("Unknown component " + token + " in view " + assetPath);
            var component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
            int p = token.IndexOf('(');
            if (p < 0) return;
            foreach (var (field, value) in Settings(token.Substring(p + 1, token.Length - p - 2)))
            {
                SetMember(component, field, value, events);
            }
        }

        // "a=1, b=6,1" -> (a, 1), (b, 6,1): a part without '=' belongs to the value before it.
        private static List<(string, string)> Settings(string text)
        {
            var list = new List<(string, string)>();
            foreach (var part in text.Split(','))
            {
                int eq = part.IndexOf('=');
                if (eq < 0 && list.Count > 0)
                {
                    var (f, v) = list[list.Count - 1];
                    list[list.Count - 1] = (f, v + "," + part.Trim());
                }
                else if (eq > 0)
                {
                    list.Add((part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
                }
            }
            return list;
        }

        private static void SetMember(Component c, string name, string value, List<(UnityEventBase, string, GameObject)> events)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var prop = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (prop != null && typeof(UnityEventBase).IsAssignableFrom(prop.PropertyType))
                {
                    events.Add(((UnityEventBase)prop.GetValue(c), value, c.gameObject));
                    return;
                }
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(c, Convert(value, prop.PropertyType));
                    return;
                }
                var field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType)) events.Add(((UnityEventBase)field.GetValue(c), value, c.gameObject));
                    else if (field.FieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType.GetElementType())) arrayPaths[(c, name)] = value;
                    else field.SetValue(c, Convert(value, field.FieldType));
                    return;
                }
            }
            throw new InvalidDataException("No field " + name + " on " + c.GetType().Name);
        }

        private static object Convert(string value, Type type)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return value;
            if (type == typeof(bool)) return bool.Parse(value);
            if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                var n = value.Split(',').Select(s => float.Parse(s.Trim(), inv)).ToArray();
                var v = new Vector3(n[0], n.Length > 1 ? n[1] : 0, n.Length > 2 ? n[2] : 0);
                return type == typeof(Vector2) ? (object)(Vector2)v : v;
            }
            return System.Convert.ChangeType(value, type, inv);
        }

        // An array field set in the view to paths from the root ("a/b, c/d") takes those objects, in order.
        private static readonly Dictionary<(Component, string), string> arrayPaths = new Dictionary<(Component, string), string>();

        // Fills a serialized field that is still null from the first descendant-or-self named like it.
        private static void Bind(Component c)
        {
            foreach (var f in SerializedReferenceFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                if (arrayPaths.Remove((c, f.Name), out var paths))
                {
                    var root = c.transform;
                    while (root.parent != null) root = root.parent;
                    var names = paths.Split(',');
                    var element = f.FieldType.GetElementType();
                    var items = Array.CreateInstance(element, names.Length);
                    for (int i = 0; i < names.Length; i++) items.SetValue(Take(root.Find(names[i].Trim()), element), i);
                    f.SetValue(c, items);
                    continue;
                }
                var found = FindNamed(c.transform, f.Name);
                if (found == null) continue;
                if (f.FieldType.IsArray)
                {
                    var element = f.FieldType.GetElementType();
                    var items = Array.CreateInstance(element, found.childCount);
                    for (int i = 0; i < found.childCount; i++) items.SetValue(Take(found.GetChild(i), element), i);
                    f.SetValue(c, items);
                }
                else
                {
                    f.SetValue(c, Take(found, f.FieldType));
                }
            }
        }

        private static IEnumerable<FieldInfo> SerializedReferenceFields(Type type)
        {
            foreach (var f in Cloner.SerializedFields(type))
            {
                var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                if (f.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly && !f.IsPublic) continue;
                if (typeof(UnityEngine.Object).IsAssignableFrom(t)) yield return f;
            }
        }

        private static object Take(Transform t, Type type)
        {
            if (type == typeof(GameObject)) return t.gameObject;
            if (typeof(Component).IsAssignableFrom(type)) return t.gameObject.GetComponent(type);
            var placeholder = (UnityEngine.Object)Activator.CreateInstance(type, true);
            placeholder.name = t.name;
            return placeholder;
        }

        private static Transform FindNamed(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (var child in t.children)
            {
                var found = FindNamed(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
