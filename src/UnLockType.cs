namespace BurgerIdle
{
    /// <summary>
    /// 阶段解锁方式
    /// </summary>
    public enum UnLockType
    {
        /// <summary>
        /// UnNecessary is 0, so a default value means the stage needs no unlock. The other values
        /// are fixed from 1 to 4.
        /// </summary>
        UnNecessary = 0,    //不需要解锁
        GoldenUnlock = 1,   //金币解锁
        DiamondUnlock = 2,   //钻石解锁
        TargetUnlock = 3,   //目标解锁
        AdUnlock = 4,   //广告解锁
    }
}
