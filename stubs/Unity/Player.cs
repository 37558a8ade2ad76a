// Stand-in for Unity: the player's frame loop, MonoBehaviour lifecycle, coroutines, Time, Input, Screen and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The Unity player's part: the host and the tests drive frames through it.
    public static class Player
    {
        /// <summary>
        /// Every frame here lasts exactly this long, so deltaTime and unscaledDeltaTime never vary
        /// from frame to frame. In Unity, frame time follows the real clock.
        /// </summary>
        public const float Step = 1f / 30f;

        // Where Debug.Log, logged exceptions and the phone SDK stand-in's lines go.
        public static Action<string> Log = s => Console.Out.WriteLine(s);

        // Exceptions thrown by game code inside lifecycle calls, coroutines, tweens and clicks; Unity logs them and goes on.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static int frameCount;
        internal static bool inFrame, inEndOfFrame;
        private static double fixedAccumulator;
        private static float lastDelta;

        private struct Entry
        {
            public MonoBehaviour b;
            public Action call;
        }

        private static readonly List<Entry> fixedUpdates = new List<Entry>();
        private static readonly List<Entry> updates = new List<Entry>();
        private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static readonly List<Object> toDestroy = new List<Object>();

        // One frame of 1/30 s: input, Start, FixedUpdate, Update, coroutines, tweens, end of frame.
        public static void Frame()
        {
            ProcessDestroys();
            frameCount++;
            inFrame = true;
            Time.unscaledDelta = Step;
            Time.delta = Step * Time.timeScale;
            lastDelta = Time.delta;
            Time.timeD += Time.delta;
            Input.BeginFrame();
            PhoneSdk.Deliver();
            RunStarts();
            if (Time.timeScale > 0)
            {
                fixedAccumulator += Time.delta;
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.inFixed = true;
                    RunList(fixedUpdates);
                    Time.inFixed = false;
                    ProcessDestroys();
                }
            }
            RunStarts();
            if (Input.GetMouseButtonDown(0) && Input.uiUnderPointer == null) SendMouseDown(Input.mousePosition);
            // Only FixedUpdate and Update are run each frame. This stub never calls LateUpdate,
            // which Unity sends after every Update.
            RunList(updates);
            ProcessDestroys();
            Coroutines.Run(false);
            ProcessDestroys();
            DG.Tweening.TweenManager.Update(Time.delta, Step);
            ProcessDestroys();
            inEndOfFrame = true;
            Coroutines.Run(true);
            inEndOfFrame = false;
            ProcessDestroys();
            Input.EndFrame();
            inFrame = false;
        }

        // Frames until that much game time has passed; while Time.timeScale is 0 each frame counts as one real step.
        public static void Run(float seconds)
        {
            double left = seconds;
            while (left > 1e-6)
            {
                Frame();
                left -= lastDelta > 0 ? lastDelta : Step;
            }
        }

        // Destroys every object and clears the stand-in's state (time, input, tweens, assets, prefs, SDK).
        public static void Reset()
        {
            foreach (var root in Scene.roots.ToArray()) MarkDestroyed(root.transform);
            Scene.roots.Clear();
            fixedUpdates.Clear();
            updates.Clear();
            toStart.Clear();
            toDestroy.Clear();
            Coroutines.all.Clear();
            DG.Tweening.TweenManager.tweens.Clear();
            frameCount = 0;
            fixedAccumulator = 0;
            lastDelta = 0;
            Time.timeD = 0;
            Time.delta = Time.unscaledDelta = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Input.Reset();
            PhoneSdk.ResetState();
            UnityEditor.AssetDatabase.cache.Clear();
            PlayerPrefs.Unload();
            Exceptions.Clear();
        }

        // The app quits: PlayerPrefs are saved.
        public static void Quit()
        {
            PlayerPrefs.Save();
        }

        // Clicks the UI Button of the first active object at that path (GameObject.Find-style) that a player can click.
        public static bool Click(string path)
        {
            var go = GameObject.Find(path, CanClick);
            if (go == null) return false;
            var button = go.GetComponent<UI.Button>();
            Input.Press(go.transform.position, go);
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return true;
        }

        // An active, interactable button within reach: a click goes to the topmost raycast target, so a button is
        // out of reach while something scaled to zero holds it, or while a shown later sibling of it or of one of
        // its parents lies over it.
        public static bool CanClick(GameObject go)
        {
            var button = go.GetComponent<UI.Button>();
            if (button == null || !button.interactable || !button.isActiveAndEnabled) return false;
            if (go.transform.lossyScale.x == 0 || go.transform.lossyScale.y == 0) return false;
            for (var t = go.transform; t.parent != null; t = t.parent)
            {
                var siblings = t.parent.children;
                for (int i = siblings.IndexOf(t) + 1; i < siblings.Count; i++)
                {
                    if (siblings[i].gameObject.activeSelf && siblings[i] is RectTransform r && r.over == t.name) return false;
                }
            }
            return true;
        }

        // A tap in the world (not on UI) at that point, seen by the next frame.
        public static void Tap(Vector3 worldPosition)
        {
            Input.Press(worldPosition, null);
        }

        // Unity sends OnMouseDown to the object whose collider a world tap hits first; here the area of an
        // object's SpriteRenderer (its size around its position) stands for the collider, nearest z first.
        private static void SendMouseDown(Vector3 point)
        {
            GameObject hit = null;
            foreach (var mb in LiveBehaviours())
            {
                var sr = mb.GetComponent<SpriteRenderer>();
                if (sr == null || !mb.isActiveAndEnabled || Lifecycle.FindMethod(mb.GetType(), "OnMouseDown", 0) == null) continue;
                Vector3 p = mb.transform.position, s = Vector3.Scale(mb.transform.lossyScale, sr.size);
                if (Mathf.Abs(point.x - p.x) <= Mathf.Abs(s.x) / 2 && Mathf.Abs(point.y - p.y) <= Mathf.Abs(s.y) / 2 && (hit == null || p.z < hit.transform.position.z)) hit = mb.gameObject;
            }
            if (hit == null) return;
            foreach (var mb in hit.GetComponents<MonoBehaviour>())
            {
                if (mb.isActiveAndEnabled) Invoke(mb, "OnMouseDown");
            }
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Exceptions.Add(e);
            Log(e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var root in Scene.roots.ToArray())
            {
                foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>())
                {
                    if (mb.awoken && mb.gameObject.Live) list.Add(mb);
                }
            }
            return list;
        }

        internal static void Invoke(MonoBehaviour mb, string message)
        {
            var m = Lifecycle.FindMethod(mb.GetType(), message, 0);
            if (m != null) Invoke(mb, m, null);
        }

        internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        // Awake (once) of a component whose object is live.
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Register(mb);
                Invoke(mb, "Awake");
            }
        }

        private static void Register(MonoBehaviour mb)
        {
            toStart.Add(mb);
            AddEntry(fixedUpdates, mb, "FixedUpdate");
            AddEntry(updates, mb, "Update");
        }

        private static void AddEntry(List<Entry> list, MonoBehaviour mb, string message)
        {
            var m = Lifecycle.FindMethod(mb.GetType(), message, 0);
            if (m != null) list.Add(new Entry { b = mb, call = (Action)Delegate.CreateDelegate(typeof(Action), mb, m) });
        }

        private static void RunStarts()
        {
            for (int i = 0; i < toStart.Count; i++)
            {
                var mb = toStart[i];
                if (mb.destroyed) { toStart.RemoveAt(i--); continue; }
                if (!mb.isActiveAndEnabled) continue;
                toStart.RemoveAt(i--);
                mb.started = true;
                var m = Lifecycle.FindMethod(mb.GetType(), "Start", 0);
                if (m != null && Invoke(mb, m, null) is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        private static void RunList(List<Entry> list)
        {
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                var e = list[i];
                if (e.b.destroyed || !e.b.started || !e.b.isActiveAndEnabled) continue;
                try
                {
                    e.call();
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
            list.RemoveAll(e => e.b.destroyed);
        }

        // An object's live state changed (SetActive, reparenting, Instantiate).
        internal static void ActivationChanged(GameObject go, bool nowLive)
        {
            if (nowLive) Activate(go.transform);
            else Deactivate(go.transform, true);
        }

        private static void Activate(Transform t)
        {
            var go = t.gameObject;
            if (!go.m_Active || go.destroyed) return;
            foreach (var c in go.components.ToArray())
            {
                // Only Awake is sent on activation. This stub never calls OnEnable, while Unity
                // sends it after Awake and again each time an object becomes active.
                if (go.Live) Wake(c);
            }
            foreach (var child in t.children.ToArray()) Activate(child);
        }

        private static void Deactivate(Transform t, bool root)
        {
            var go = t.gameObject;
            if (!root && !go.m_Active) return;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    Invoke(mb, "OnDisable");
                    Coroutines.StopOwner(mb);
                }
            }
            foreach (var child in t.children.ToArray()) Deactivate(child, false);
        }

        internal static void QueueDestroy(Object o)
        {
            if (o == null) return;
            if (o is GameObject || o is Component)
            {
                if (!toDestroy.Exists(x => ReferenceEquals(x, o))) toDestroy.Add(o);
            }
            else
            {
                o.destroyed = true;
            }
        }

        internal static void ProcessDestroys()
        {
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in list)
                {
                    if (o is GameObject go) DestroyNow(go);
                    else DestroyNow((Component)o);
                }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            if (go.Live) Deactivate(go.transform, true);
            SendDestroy(go.transform);
            var parent = go.transform.parent;
            if (parent != null) parent.children.Remove(go.transform);
            else Scene.roots.Remove(go);
            MarkDestroyed(go.transform);
        }

        private static void SendDestroy(Transform t)
        {
            foreach (var c in t.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken) Invoke(mb, "OnDestroy");
            }
            foreach (var child in t.children.ToArray()) SendDestroy(child);
        }

        private static void MarkDestroyed(Transform t)
        {
            t.gameObject.destroyed = true;
            foreach (var c in t.gameObject.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) Coroutines.StopOwner(mb);
            }
            foreach (var child in t.children) MarkDestroyed(child);
        }

        private static void DestroyNow(Component c)
        {
            if (c.destroyed || c is Transform || c.gameObject == null) return;
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.gameObject.Live) Invoke(mb, "OnDisable");
                Invoke(mb, "OnDestroy");
                Coroutines.StopOwner(mb);
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }
    }

    // MonoBehaviour messages are found by name on the most-derived class that declares them, private ones too.
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (cache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal int kind;
        internal int frame;
        internal double time;
    }

    internal static class Coroutines
    {
        private const int NextFrame = 0, Seconds = 1, EndOfFrame = 2;
        internal static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.gameObject == null || !owner.gameObject.Live)
            {
                Player.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            all.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Player.LogException(e);
                more = false;
            }
            if (!more)
            {
                co.done = true;
                return;
            }
            switch (co.routine.Current)
            {
                case WaitForSeconds w:
                    co.kind = Seconds;
                    co.frame = Player.frameCount + 1;
                    co.time = Time.timeD + w.seconds;
                    break;
                case WaitForEndOfFrame _:
                    co.kind = EndOfFrame;
                    co.frame = Player.inFrame && !Player.inEndOfFrame ? Player.frameCount : Player.frameCount + 1;
                    break;
                default:
                    co.kind = NextFrame;
                    co.frame = Player.frameCount + 1;
                    break;
            }
        }

        internal static void Run(bool endOfFrame)
        {
            int n = all.Count;
            for (int i = 0; i < n; i++)
            {
                var co = all[i];
                if (co.done) continue;
                bool ready = endOfFrame
                    ? co.kind == EndOfFrame && co.frame <= Player.frameCount
                    : co.kind == NextFrame && co.frame <= Player.frameCount
                      || co.kind == Seconds && co.frame <= Player.frameCount && Time.timeD + 1e-6 >= co.time;
                if (ready) Step(co);
            }
            all.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in all)
            {
                if (ReferenceEquals(co.owner, owner) && match(co)) co.done = true;
            }
        }

        internal static void StopOwner(MonoBehaviour owner)
        {
            foreach (var co in all)
            {
                if (ReferenceEquals(co.owner, owner)) co.done = true;
            }
        }
    }

    public static class Time
    {
        internal static double timeD;
        internal static float delta, unscaledDelta;
        internal static bool inFixed;

        public static float deltaTime => inFixed ? fixedDeltaTime : delta;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Inside FixedUpdate this still gives the frame's accumulated scaled time. Unity returns
        /// fixedTime there instead.
        /// </summary>
        public static float time => (float)timeD;

        public static float unscaledDeltaTime => unscaledDelta;

        public static int frameCount => Player.frameCount;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Player.Log(message?.ToString() ?? "Null");
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 in this stub, while Unity reports the device's actual screen size.
        /// </summary>
        public static int width => 1080;

        public static int height => 1920;
    }

    public enum TouchPhase
    {
        Began,
    }

    public struct Touch
    {
        public TouchPhase phase { get; }

        public Vector2 position { get; }
    }

    // A mouse: a press (from Player.Tap or Player.Click) is seen for one frame; touches are not supported.
    public static class Input
    {
        private static bool down, pending;
        private static Vector3 mouse, pendingPosition;
        private static GameObject pendingUi;
        internal static GameObject uiUnderPointer;

        public static Vector3 mousePosition => mouse;

        /// <summary>
        /// Always false here, and touches is always empty. Unity reports the device's touchscreen
        /// and its current touches.
        /// </summary>
        public static bool touchSupported => false;

        public static Touch[] touches => new Touch[0];

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only the left button (0) can ever read as pressed in this stub, while Unity also
            // reports buttons 1 and 2.
            return button == 0 && down;
        }

        internal static void Press(Vector3 position, GameObject ui)
        {
            pending = true;
            pendingPosition = position;
            pendingUi = ui;
        }

        internal static void BeginFrame()
        {
            if (!pending) return;
            pending = false;
            down = true;
            mouse = pendingPosition;
            uiUnderPointer = pendingUi;
            pendingUi = null;
        }

        internal static void EndFrame()
        {
            down = false;
            uiUnderPointer = null;
        }

        internal static void Reset()
        {
            pending = down = false;
            mouse = pendingPosition = default;
            pendingUi = uiUnderPointer = null;
        }
    }
}
