/*
 * Event argument with one flag, OnlyDiamond, set by the sender before raising. Id is the hash of
 * this class's Type.
 */
using GameFramework.Event;

namespace BurgerIdle
{
    public class GiftBoughtEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(GiftBoughtEvent).GetHashCode();
        public bool OnlyDiamond { get; set; }

        public GiftBoughtEvent()
        {

        }
        public override int Id => EventId;
        public override void Clear()
        {

        }
    }
}
