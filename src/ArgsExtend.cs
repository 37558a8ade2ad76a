/*
 * Event-argument classes for the GameFramework event system. Each derives GameEventArgs and
 * exposes a static EventId taken from its own type's hash code, which its Id override returns, so
 * firing and subscribing code match on the same number. Senders set the properties and fire the
 * instance. None of the Clear overrides reset any property, so a sender has to assign every
 * property its receivers read.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class PlateChildShownArgs : GameEventArgs
    {
        public PlateChildShownArgs() { }
        public bool PlayScale { get; set; }
        /// <summary>
        /// A Type's hash code is fixed for the life of the process but is not guaranteed to match
        /// between runs, so the id should only be compared at run time, never stored.
        /// </summary>
        public static readonly int EventId = typeof(PlateChildShownArgs).GetHashCode();
        public override int Id => EventId;
        public int ParentId { get; set; }
        public override void Clear() { }
    }

    public class PlateGotTargetEvent : GameEventArgs
    {
        public PlateGotTargetEvent() { }
        /// <summary>
        /// A plain int rather than an enum, so the sender and the receivers have to agree on what
        /// each value means.
        /// </summary>
        public int EventType { get; set; }
        public Plate Plate { get; set; }

        public override void Clear()
        {
        }

        public static readonly int EventId = typeof(PlateGotTargetEvent).GetHashCode();
        public override int Id => EventId;
    }
    public class PlateShownEvent : GameEventArgs
    {
        public PlateShownEvent() { }

        public static readonly int EventId = typeof(PlateShownEvent).GetHashCode();
        public override int Id => EventId;
        public override void Clear() { }
    }

    public class SceneItemEvent : GameEventArgs
    {
        public SceneItemEvent() { }
        public enum SceneItemEventType
        {
            GetReward,
            UnlockByCoins,
            UnlockByDiamond,
            UnlockByAd,
            SwitchScene,
            ResourceLoaded
        }

        public SceneItemEventType EventType { get; set; }

        /// <summary>
        /// Untyped payload: receivers cast it according to EventType, and a wrong cast fails at run
        /// time.
        /// </summary>
        public object EventData { get; set; }
        public static readonly int EventId = typeof(SceneItemEvent).GetHashCode();
        public override int Id => EventId;
        public override void Clear()
        {
        }
    }

    public class TaskItemEvent : GameEventArgs
    {
        public TaskItemEvent()
        {
        }

        public DRTask Task { get; set; }
        public static readonly int EventId = typeof(TaskItemEvent).GetHashCode();
        public override int Id => EventId;
        public override void Clear()
        {
        }
    }

    /// <summary>
    /// Carries no data; the event id on its own is the signal.
    /// </summary>
    public class WantQueueEvent : GameEventArgs
    {
        public WantQueueEvent() { }
        public static readonly int EventId = typeof(WantQueueEvent).GetHashCode();
        public override int Id => EventId;
        public override void Clear() { }
    }

    /// <summary>
    /// Also carries no data, so subscribers act on the id alone.
    /// </summary>
    public class WorkStationIdleEvent : GameEventArgs
    {
        public WorkStationIdleEvent() { }
        public static readonly int EventId = typeof(WorkStationIdleEvent).GetHashCode();
        public override int Id => EventId;
        public override void Clear() { }
    }
}
