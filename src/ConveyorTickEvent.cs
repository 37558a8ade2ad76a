using GameFramework.Event;

namespace BurgerIdle
{
    public class ConveyorTickEvent : GameEventArgs
    {
        /// <summary>
        /// Carries no data; Id is the type's hash code and is valid only within one run.
        /// </summary>
        public static readonly int EventId = typeof(ConveyorTickEvent).GetHashCode();

        public ConveyorTickEvent()
        {

        }
        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
