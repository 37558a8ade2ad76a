// A replacement of the Game Framework: the event pool and the framework's own event args.
using System;
using System.Collections.Generic;

namespace GameFramework.Event
{
    /// <summary>Base of every game event; the event component dispatches by Id and releases the args to the reference pool.</summary>
    public abstract class GameEventArgs : EventArgs, IReference
    {
        public abstract int Id { get; }
        public abstract void Clear();
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework;
    using GameFramework.Event;

    /// <summary>
    /// Fire queues an event; Update dispatches the queued events in order (on the next frame for events fired after
    /// this component's Update), then releases each args object to the reference pool. The sender is handed on as given.
    /// </summary>
    public sealed class EventComponent : GameFrameworkComponent
    {
        private readonly Dictionary<int, List<EventHandler<GameEventArgs>>> m_Handlers = new Dictionary<int, List<EventHandler<GameEventArgs>>>();
        private readonly Queue<KeyValuePair<object, GameEventArgs>> m_Events = new Queue<KeyValuePair<object, GameEventArgs>>();

        /// <summary>A handler subscribed twice runs twice.</summary>
        public void Subscribe(int id, EventHandler<GameEventArgs> handler)
        {
            if (handler == null)
            {
                throw new GameFrameworkException("Event handler is invalid.");
            }
            if (!m_Handlers.TryGetValue(id, out List<EventHandler<GameEventArgs>> handlers))
            {
                handlers = new List<EventHandler<GameEventArgs>>();
                m_Handlers.Add(id, handlers);
            }
            // The handler is added without a duplicate check; Game Framework's event component
            // throws when the same handler is subscribed again for an id.
            handlers.Add(handler);
        }

        /// <summary>Removes one subscription of an equal delegate; an absent handler is ignored.</summary>
        public void Unsubscribe(int id, EventHandler<GameEventArgs> handler)
        {
            if (m_Handlers.TryGetValue(id, out List<EventHandler<GameEventArgs>> handlers))
            {
                // List.Remove returns false for a handler that is absent, and that result is
                // ignored; Game Framework throws when a handler that was not subscribed is
                // unsubscribed.
                handlers.Remove(handler);
            }
        }

        public void Fire(object sender, GameEventArgs e)
        {
            if (e == null)
            {
                throw new GameFrameworkException("Event is invalid.");
            }
            // The queue is not locked here; Game Framework's Fire locks its event queue, so events
            // can also be fired from other threads.
            m_Events.Enqueue(new KeyValuePair<object, GameEventArgs>(sender, e));
        }

        private void Update()
        {
            while (m_Events.Count > 0)
            {
                KeyValuePair<object, GameEventArgs> queued = m_Events.Dequeue();
                Dispatch(queued.Key, queued.Value);
                ReferencePool.Release(queued.Value);
            }
        }

        private void Dispatch(object sender, GameEventArgs e)
        {
            if (!m_Handlers.TryGetValue(e.Id, out List<EventHandler<GameEventArgs>> handlers) || handlers.Count == 0)
            {
                return;
            }
            // A handler may subscribe or unsubscribe while the event is dispatched; one removed meanwhile is not called.
            foreach (EventHandler<GameEventArgs> handler in handlers.ToArray())
            {
                if (handlers.Contains(handler))
                {
                    handler(sender, e);
                }
            }
        }
    }

    public sealed class LoadConfigSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadConfigSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public string ConfigName { get; internal set; }
        public object UserData { get; internal set; }
        public override void Clear() { ConfigName = null; UserData = null; }
    }

    public sealed class LoadConfigFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadConfigFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public string ConfigName { get; internal set; }
        public string ConfigAssetName { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public object UserData { get; internal set; }
        public override void Clear() { ConfigName = null; ConfigAssetName = null; ErrorMessage = null; UserData = null; }
    }

    public sealed class LoadDataTableSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDataTableSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DataTableName { get; internal set; }
        public object UserData { get; internal set; }
        public override void Clear() { DataTableName = null; UserData = null; }
    }

    public sealed class LoadDataTableFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDataTableFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DataTableName { get; internal set; }
        public string DataTableAssetName { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public object UserData { get; internal set; }
        public override void Clear() { DataTableName = null; DataTableAssetName = null; ErrorMessage = null; UserData = null; }
    }

    public sealed class LoadDictionarySuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDictionarySuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DictionaryName { get; internal set; }
        public object UserData { get; internal set; }
        public override void Clear() { DictionaryName = null; UserData = null; }
    }

    public sealed class LoadDictionaryFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDictionaryFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DictionaryName { get; internal set; }
        public string DictionaryAssetName { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public object UserData { get; internal set; }
        public override void Clear() { DictionaryName = null; DictionaryAssetName = null; ErrorMessage = null; UserData = null; }
    }

    public sealed class OpenUIFormSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OpenUIFormSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public object UserData { get; internal set; }
        public override void Clear() { UserData = null; }
    }
}
