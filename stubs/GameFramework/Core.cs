// A replacement of the Game Framework: exceptions, reference pool, Utility, variables, GameEntry, components, Log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework
{
    public class GameFrameworkException : Exception
    {
        public GameFrameworkException(string message) : base(message) { }
    }

    /// <summary>An object that the reference pool hands out again after Clear.</summary>
    public interface IReference
    {
        void Clear();
    }

    public static class ReferencePool
    {
        private static readonly Dictionary<Type, Queue<IReference>> s_Free = new Dictionary<Type, Queue<IReference>>();

        public static T Acquire<T>() where T : class, IReference, new()
        {
            if (s_Free.TryGetValue(typeof(T), out Queue<IReference> free) && free.Count > 0)
            {
                return (T)free.Dequeue();
            }
            return new T();
        }

        /// <summary>Clears the reference and keeps it for the next Acquire of its type.</summary>
        public static void Release(IReference reference)
        {
            if (reference == null)
            {
                throw new GameFrameworkException("Reference is invalid.");
            }
            reference.Clear();
            if (!s_Free.TryGetValue(reference.GetType(), out Queue<IReference> free))
            {
                free = new Queue<IReference>();
                s_Free.Add(reference.GetType(), free);
            }
            free.Enqueue(reference);
        }

        public static void ClearAll()
        {
            s_Free.Clear();
        }
    }

    public static class Utility
    {
        public static class Text
        {
            public static string Format(string format, object arg0)
            {
                return string.Format(format, arg0);
            }

            public static string Format(string format, object arg0, object arg1)
            {
                return string.Format(format, arg0, arg1);
            }

            public static string Format(string format, object arg0, object arg1, object arg2)
            {
                return string.Format(format, arg0, arg1, arg2);
            }
        }

        /// <summary>JSON through a helper that the game sets (SetJsonHelper).</summary>
        public static class Json
        {
            public interface IJsonHelper
            {
                string ToJson(object obj);
                T ToObject<T>(string json);
            }

            private static IJsonHelper s_JsonHelper;

            public static void SetJsonHelper(IJsonHelper jsonHelper)
            {
                s_JsonHelper = jsonHelper;
            }

            public static string ToJson(object obj)
            {
                return Helper.ToJson(obj);
            }

            public static T ToObject<T>(string json)
            {
                return Helper.ToObject<T>(json);
            }

            private static IJsonHelper Helper
            {
                get
                {
                    if (s_JsonHelper == null)
                    {
                        throw new GameFrameworkException("JSON helper is invalid.");
                    }
                    return s_JsonHelper;
                }
            }
        }
    }

    /// <summary>A named value handed to a state machine (SetData); the game never reads one back.</summary>
    public abstract class Variable
    {
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework;
    using GameFramework.Event;

    public sealed class VarInt : Variable
    {
        public static implicit operator VarInt(int value)
        {
            // The conversion drops the int in this stub: the new VarInt holds no value, unlike the
            // framework's VarInt, which keeps it.
            return new VarInt();
        }
    }

    /// <summary>Holds the framework components; each registers itself when it wakes.</summary>
    public static class GameEntry
    {
        private static readonly List<GameFrameworkComponent> s_Components = new List<GameFrameworkComponent>();

        public static T GetComponent<T>() where T : GameFrameworkComponent
        {
            return (T)GetComponent(typeof(T));
        }

        public static GameFrameworkComponent GetComponent(Type type)
        {
            foreach (GameFrameworkComponent component in s_Components)
            {
                if (component != null && component.GetType() == type)
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>Forgets every component and pooled reference, so that the game can start again in this process.</summary>
        public static void Shutdown()
        {
            s_Components.Clear();
            InstancePool.All.Clear();
            ReferencePool.ClearAll();
        }

        internal static void RegisterComponent(GameFrameworkComponent component)
        {
            // A second component of the same type replaces the first in this stub, whereas the
            // framework logs an error and keeps the one already registered.
            s_Components.RemoveAll(c => c == null || c.GetType() == component.GetType());
            s_Components.Add(component);
        }

        /// <summary>Fires a framework event through the event component, when there is one.</summary>
        internal static void Fire(object sender, GameEventArgs e)
        {
            EventComponent eventComponent = GetComponent<EventComponent>();
            if (eventComponent != null)
            {
                eventComponent.Fire(sender, e);
            }
        }
    }

    public abstract class GameFrameworkComponent : MonoBehaviour
    {
        protected virtual void Awake()
        {
            GameEntry.RegisterComponent(this);
        }
    }

    /// <summary>The framework log; it writes through UnityEngine.Debug.Log, warnings and errors with their level first.</summary>
    public static class Log
    {
        public static void Debug(string message) => UnityEngine.Debug.Log(message);

        public static void Info(string message) => UnityEngine.Debug.Log(message);
        public static void Info(string format, object arg0) => Info(Utility.Text.Format(format, arg0));

        public static void Warning(string message) => UnityEngine.Debug.Log("Warning: " + message);
        public static void Warning(string format, object arg0) => Warning(Utility.Text.Format(format, arg0));
        public static void Warning(string format, object arg0, object arg1) => Warning(Utility.Text.Format(format, arg0, arg1));

        public static void Error(string message) => UnityEngine.Debug.Log("Error: " + message);
        public static void Error(string format, object arg0) => Error(Utility.Text.Format(format, arg0));
        public static void Error(string format, object arg0, object arg1) => Error(Utility.Text.Format(format, arg0, arg1));
        public static void Error(string format, object arg0, object arg1, object arg2) => Error(Utility.Text.Format(format, arg0, arg1, arg2));
    }

    public static class UnityExtension
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
    }
}
