/*
 * Event argument with a ChallengeEventType and an untyped ExtraData payload. Subscribers branch on
 * EventType and cast ExtraData to whatever that type places there.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    //挑战相关
    public class BossChallengeEvent : GameEventArgs
    {
        /// <summary>
        /// Computed once from this Type's hash code. Id returns it so the event system can route
        /// this class to its handlers.
        /// </summary>
        public static readonly int EventId = typeof(BossChallengeEvent).GetHashCode();

        public BossChallengeEvent()
        {

        }
        public override int Id => EventId;

        public ChallengeEventType EventType { get; set; }

        /// <summary>
        /// 额外数据
        /// BurgerDone 表示汉堡id
        /// </summary>
        public object ExtraData { get; set; }
        public override void Clear()
        {
        }
    }
}
