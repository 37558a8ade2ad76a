namespace BurgerIdle
{
    /// <summary>
    /// Starts at 1, so default(RewardType) is 0, which matches no member; Diamond is 2 and Props is
    /// 3.
    /// </summary>
    public enum RewardType
    {
        Coin = 1,   //金币
        Diamond,    //钻石
        Props,      //道具
    }
}
