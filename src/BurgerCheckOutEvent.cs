/*
 * Event argument carrying a DRBurger row and a golden flag. The constructor sets neither, so the
 * sender assigns both properties before raising it.
 */
using GameFramework.Event;

namespace BurgerIdle
{
    public class BurgerCheckOutEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(BurgerCheckOutEvent).GetHashCode();
        public DRBurger Burger { get; set; }
        public bool IsGolden { get; set; }

        public override void Clear()
        {
        }

        public override int Id => EventId;
    }
}
