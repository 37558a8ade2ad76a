/*
 * Currencies a task can pay out, numbered from one, so zero matches no member.
 */
namespace BurgerIdle
{
    public enum TaskRewardType
    {
        Coin = 1,   //金币
        Diamond,    //钻石
    }
}
