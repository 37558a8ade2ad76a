/*
 * Shared event argument: one Id covers many situations, told apart by EventType. ExtraData is an
 * untyped value whose meaning depends on that type.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    /// <summary>
    /// 通用事件
    /// </summary>
    public class CommonEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(CommonEvent).GetHashCode();

        public CommonEvent()
        {
        }

        public CommonEventType EventType
        {
            get;
            set;
        }

        /// <summary>
        /// Value types stored here are boxed, so receivers must cast according to EventType.
        /// </summary>
        public object ExtraData
        {
            get;set;
        }

        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
