using GameFramework.Event;
namespace BurgerIdle
{
    public class CustomerReadyEvent : GameEventArgs
    {
        /// <summary>
        /// No payload, so Clear has nothing to reset.
        /// </summary>
        public static readonly int EventId = typeof(CustomerReadyEvent).GetHashCode();

        public CustomerReadyEvent()
        {
        }
        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
