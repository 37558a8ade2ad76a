/*
 * Event argument with public fields for a DRBurger row and a golden flag. Senders assign them
 * directly after construction, because the constructor sets nothing.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class BurgerDoneEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(BurgerDoneEvent).GetHashCode();

        public BurgerDoneEvent()
        {
        }

        public DRBurger DRBurger;

        public bool IsGolden;
        public override int Id => EventId;

        public override void Clear()
        {
        }
    }
}
