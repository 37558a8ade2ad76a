using GameFramework.Event;
namespace BurgerIdle
{
    public class CustomerAnimationEvent: GameEventArgs
    {
        public static readonly int EventId = typeof(CustomerAnimationEvent).GetHashCode();
        
        public CustomerAnimationEvent()
        {
        }

        /// <summary>
        /// Left unset, Type and State default to In and Completed, their first members. Clear
        /// resets neither of them, nor Customer.
        /// </summary>
        public Person Customer { get; set; }
        /// <summary>
        /// 动画类型
        /// </summary>
        public AnimationType Type{ get; set; }

        public enum AnimationType
        {
            In,
            Out
        }
        /// <summary>
        /// 状态
        /// </summary>
        public AnimationState State{ get; set; }

        public enum AnimationState
        {
            Completed,
            Playing
        }
        
        public override int Id => EventId;
        public override void Clear()
        {
        }
    }
}
