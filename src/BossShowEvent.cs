/*
 * Event argument whose only payload is a BossShowType, which the sender assigns before raising it.
 * Id is the hash of this class's Type.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class BossShowEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(BossShowEvent).GetHashCode();

        public BossShowEvent()
        {

        }
        public override int Id => EventId;

        public BossShowType EventType { get; set; }
        public override void Clear()
        {

        }
    }
}
