/*
 * Event argument naming one burger only by BurgerId. Unlike the other burger events, it carries no
 * DRBurger row.
 */
using GameFramework.Event;
namespace BurgerIdle
{
    public class BurgerUpgradeEvent: GameEventArgs
    {
        /// <summary>
        /// Hash of this Type, returned by Id so subscribers to this event can be matched.
        /// </summary>
        public static readonly int EventId = typeof(BurgerUpgradeEvent).GetHashCode();

        public BurgerUpgradeEvent()
        {
        }

        /// <summary>
        /// 汉堡ID
        /// </summary>
        public int BurgerId { get; set; }

        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
