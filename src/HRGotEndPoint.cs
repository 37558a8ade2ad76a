/*
 * Event argument carrying one type id, ResTypeId, which the sender fills in before raising it. Id
 * is the hash of this class's Type.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class HRGotEndPoint : GameEventArgs
    {
        public static readonly int EventId = typeof(HRGotEndPoint).GetHashCode();
        public HRGotEndPoint()
        {
        }

        public int ResTypeId
        {
            get;set;
        }
        public override int Id => EventId;
        public override void Clear()
        {

        }
    }
}
