/*
 * Event argument carrying AddedCoin as a BigInteger, so coin amounts larger than the int or long
 * range can reach subscribers.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class BurgerOutEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(BurgerOutEvent).GetHashCode();

        public BurgerOutEvent()
        {
        }
        public BigInteger AddedCoin { get; set; }
        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
