namespace BurgerIdle
{
    /// <summary>
    /// <para>SDK数据统计事件类型</para>
    /// </summary>
    public enum SDKStatisticsEventType
    {
        /// <summary>
        /// <para>工作完成</para>
        /// </summary>
        WorkComplete = 0,

        /// <summary>
        /// <para>解锁mark</para>
        /// </summary>
        BurgerUnlock = 1,

        /// <summary>
        /// <para>mark升级</para>
        /// </summary>
        BurgerLevelUp = 2,

        /// <summary>
        /// <para>玩家升级</para>
        /// </summary>
        PlayerLevelUp = 3,

        /// <summary>
        /// <para>场景升级</para>
        /// </summary>
        SceneUpgrade = 4,

        /// <summary>
        /// <para>通关时长</para>
        /// </summary>
        PlayTime = 5,

        /// <summary>
        /// <para>通关天数</para>
        /// </summary>
        PlayDay = 6,

        /// <summary>
        /// <para>观看激励广告</para>
        /// </summary>
        RewardAd = 7,

        /// <summary>
        /// <para>插屏广告</para>
        /// </summary>
        InterstAd = 8,

        /// <summary>
        /// <para>离线收入</para>
        /// </summary>
        OfflineReward = 9,

        /// <summary>
        /// <para>场景解锁</para>
        /// </summary>
        SceneUnlock = 10,

        /// <summary>
        /// <para>超级汉堡</para>
        /// </summary>
        SuperBurger = 11,

        /// <summary>
        /// <para>Vip顾客</para>
        /// </summary>
        VipCustomer = 12,

        /// <summary>
        /// <para>尝试购买(未完成付费行为)</para>
        /// </summary>
        IAPTry = 13,

        /// <summary>
        /// <para>成功购买(完成付费行为)</para>
        /// </summary>
        IAPSuccess = 14,

        /// <summary>
        /// <para>尝试钻石购买(未完成钻石消耗行为)</para>
        /// </summary>
        DiamondTry = 15,

        /// <summary>
        /// <para>成功钻石购买(完成钻石消耗行为)</para>
        /// </summary>
        DiamondSuccess = 16,

        /// <summary>
        /// <para>赚钱广告</para>
        /// </summary>
        EarningAD = 17,

        /// <summary>
        /// <para>开启游戏</para>
        /// </summary>
        EnterGame = 18,

        /// <summary>
        /// <para>任务</para>
        /// </summary>
        Task = 19,

        /// <summary>
        /// <para>宝箱奖励</para>
        /// </summary>
        TreasureReward = 20,

        /// <summary>
        /// <para>新礼包</para>
        /// </summary>
        NewGift = 21,

        /// <summary>
        /// <para>新手引导触发</para>
        /// </summary>
        Guide = 22,

        /// <summary>
        /// 成就
        /// </summary>
        Achivement = 23,

        /// <summary>
        /// 挑战
        /// </summary>
        Challenge = 24,
    }
}
