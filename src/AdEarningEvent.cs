/*
 * Payload-free event argument. Subscribers recognise it only by Id, which returns the hash code of
 * this class's own Type.
 */
using GameFramework.Event;

namespace BurgerIdle
{
    public class AdEarningEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(AdEarningEvent).GetHashCode();

        public AdEarningEvent()
        {
        }

        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
