/*
 * Defines two event argument types for messages between the game and the guide system. Each is
 * identified by its type's hash code and has an empty Clear. AchievementInstance subscribes to
 * GuideSystemToGameEvent and adds one to the guide achievement per event, whatever its Type.
 * SendToGuideSystemEvent carries a type, a payload and a count.
 */
using GameFramework.Event;

namespace BurgerIdle
{
    public class SendToGuideSystemEvent : GameEventArgs
    {
        public static readonly int EventId = typeof (SendToGuideSystemEvent).GetHashCode ();

        /// <summary>
        ///     引导事件类型 GuideEventType
        /// </summary>
        public GuideEventType Type;

        /// <summary>
        ///     GuideEventType用不上，先保留
        /// </summary>
        public object Data;

        /// <summary>
        ///     计入成就的数量
        /// </summary>
        public BigInteger Count;

        public override int Id
        {
            get { return EventId; }
        }

        public override void Clear()
        {
        }
    }

    public class GuideSystemToGameEvent: GameEventArgs
    {
        public static readonly int EventId = typeof (GuideSystemToGameEvent).GetHashCode ();

        /// <summary>
        ///     引导完成对应的类型
        ///     GuideConditionType.ClickWorkStation  UnlockWorkStation(工作站解锁)
        ///     GuideConditionType.ClickDynamicScene UnlockLevelByCoin(节点花钱解锁场景)
        ///     其他无 GuideEventType.None
        /// </summary>
        public GuideEventType Type;
        
        public override int Id => EventId;

        public override void Clear()
        {
        }
    }
}
