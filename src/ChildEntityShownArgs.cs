/*
 * Payload-free event argument. Handlers are matched by Id, which is the hash code of this class's
 * Type.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class ChildEntityShownArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(ChildEntityShownArgs).GetHashCode();

        public ChildEntityShownArgs()
        {
        }

        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
