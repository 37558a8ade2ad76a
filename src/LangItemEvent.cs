/*
 * Payload-free event argument. Handlers are matched only by Id, the hash code of this class's
 * Type.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class LangItemEvent : GameEventArgs
    {
        public static readonly int EventId = typeof(LangItemEvent).GetHashCode();

        public LangItemEvent()
        {

        }
        public override int Id => EventId;
        public override void Clear()
        {

        }
    }
}
