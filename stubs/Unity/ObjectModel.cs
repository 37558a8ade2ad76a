// Stand-in for Unity: the object model (Object, GameObject, Component, Transform, Behaviour, MonoBehaviour).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        private string m_Name = "";
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return this is Component c ? (c.gameObject != null ? c.gameObject.m_Name : "") : m_Name; }
            set
            {
                if (this is Component c) { if (c.gameObject != null) c.gameObject.m_Name = value; }
                else m_Name = value;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go)
            {
                return (T)(Object)Cloner.CloneTree(go, parent, out _);
            }
            if (original is Component c)
            {
                Cloner.CloneTree(c.gameObject, parent, out var map);
                return (T)map[c];
            }
            // Only GameObjects and components can be cloned here, while Unity can also instantiate
            // other objects, such as a ScriptableObject, where this stub throws.
            throw new NotSupportedException("Instantiate of " + original.GetType().Name);
        }

        public static void Destroy(Object obj)
        {
            Player.QueueDestroy(obj);
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        // Part of a loaded view (a template); such objects are not in the scene and get no lifecycle calls.
        internal bool asset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        internal GameObject(string name, bool rect, bool asset)
        {
            this.name = name;
            this.asset = asset;
            Transform t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            transform = t;
            if (!asset) Scene.roots.Add(this);
        }

        public GameObject gameObject => this;

        public Transform transform { get; private set; }

        public bool activeSelf => m_Active;

        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // In the scene, not destroyed and active: lifecycle messages reach it.
        internal bool Live => !destroyed && !asset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = Live;
            m_Active = value;
            if (was != Live) Player.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (Live) Player.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list, true);
            return list.ToArray();
        }

        // As in Unity, the object it is called on is searched even when inactive; its children only when active.
        private static void Collect<T>(Transform t, bool includeInactive, List<T> list, bool self = false)
        {
            if (!self && !includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components)
            {
                if (c is T x) list.Add(x);
            }
            foreach (var child in t.children)
            {
                Collect(child, includeInactive, list);
            }
        }

        // Unity's GameObject.Find: an active object by name, or by a path whose last parts must match
        // (a leading '/' ties the path to a root).
        public static GameObject Find(string name)
        {
            return Find(name, go => true);
        }

        // The first active object at that path that also passes the test.
        internal static GameObject Find(string name, Predicate<GameObject> test)
        {
            foreach (var root in Scene.roots.ToArray())
            {
                var found = FindIn(root.transform, name, test);
                if (found != null) return found;
            }
            return null;
        }

        private static GameObject FindIn(Transform t, string path, Predicate<GameObject> test)
        {
            if (!t.gameObject.m_Active || t.gameObject.destroyed) return null;
            if (PathMatches(t, path) && test(t.gameObject)) return t.gameObject;
            foreach (var child in t.children)
            {
                var found = FindIn(child, path, test);
                if (found != null) return found;
            }
            return null;
        }

        private static bool PathMatches(Transform t, string path)
        {
            bool rooted = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i]) return false;
                t = t.parent;
            }
            return !rooted || t == null;
        }

        public void SendMessage(string methodName, object value)
        {
            // A message that no method answers is dropped silently here, whereas Unity's
            // SendMessage with its default RequireReceiver option logs an error.
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                var m = Lifecycle.FindMethod(mb.GetType(), methodName, 1) ?? Lifecycle.FindMethod(mb.GetType(), methodName, 0);
                if (m != null) Player.Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            internal set { m_GameObject = value; }
        }

        public Transform transform => m_GameObject?.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        // Kept as set; nothing rotates.
        public Quaternion rotation = Quaternion.identity;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        internal Vector3 lossyScale => m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, localPosition); }
            set
            {
                if (m_Parent == null) { localPosition = value; return; }
                Vector3 s = m_Parent.lossyScale, d = value - m_Parent.position;
                localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException about the child being out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            GameObject go = gameObject;
            bool was = go.Live;
            Vector3 world = position;
            if (m_Parent != null) m_Parent.children.Remove(this);
            else Scene.roots.Remove(go);
            m_Parent = p;
            if (p != null) p.children.Add(this);
            else if (!go.asset) Scene.roots.Add(go);
            if (worldPositionStays) position = world;
            if (was != go.Live) Player.ActivationChanged(go, !was);
        }

        // Unity's Transform.Find: a child path, inactive children included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in t.children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            // This iterates a copy of the child list taken when the loop begins, so children added
            // or moved away during the loop don't change it, while Unity's enumerator reads the
            // live children by index, so moving one out skips the next.
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        // Rects have no size here: a view names the earlier sibling this one lies over, as a full-size
        // raycast-target image over it does in Unity (RectTransform(over=NAME)).
        internal string over;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Behaviours have no enabled flag here, so the result depends only on the object being
        /// live, while in Unity a disabled behaviour on a live object also gives false.
        /// </summary>
        public bool isActiveAndEnabled => gameObject != null && gameObject.Live;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, 1) ?? Lifecycle.FindMethod(GetType(), methodName, 0);
            if (m == null) throw new MissingMethodException(GetType().Name, methodName);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, co => co.routine == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Coroutines.Stop(this, co => co.methodName == methodName);
        }
    }

    // The scene: the root objects in creation order.
    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
    }

    // Instantiate: clones a tree of objects with their components' serialized fields; references that
    // point into the tree are remapped to the clones.
    internal static class Cloner
    {
        internal static GameObject CloneTree(GameObject original, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = CreateClones(original, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            }
            clone.name = original.name + "(Clone)";
            bool wasActive = clone.m_Active;
            clone.m_Active = false;
            if (parent != null) clone.transform.SetParent(parent, false);
            clone.SetActive(wasActive);
            return clone;
        }

        private static GameObject CreateClones(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform, false);
            dst.m_Active = src.m_Active;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = dst;
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                if (child.gameObject.destroyed) continue;
                var cc = CreateClones(child.gameObject, map);
                Scene.roots.Remove(cc);
                cc.transform.m_Parent = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) yield return f;
                }
            }
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                if (TryCopy(f.GetValue(src), map, out object v)) f.SetValue(dst, v);
            }
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static bool TryCopy(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null:
                case string _:
                    return true;
                case Object o:
                    copy = map.TryGetValue(o, out var mapped) ? mapped : o;
                    return true;
                case Events.UnityEventBase e:
                    copy = e.CloneWith(map);
                    return true;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        arr.SetValue(TryCopy(a.GetValue(i), map, out var x) ? x : a.GetValue(i), i);
                    }
                    copy = arr;
                    return true;
            }
            Type t = value.GetType();
            if (t.IsValueType) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value)
                {
                    list.Add(TryCopy(item, map, out var x) ? x : item);
                }
                copy = list;
                return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
            {
                // This copy is shallow, so lists and object references inside the nested object
                // are shared with the original and not remapped into the clone, whereas Unity
                // serializes nested serializable classes field by field and gives the clone its
                // own lists and remapped references.
                copy = MemberwiseCloneMethod.Invoke(value, null);
                return true;
            }
            return false;
        }
    }
}
