namespace BurgerIdle
{
    /// <summary>
    /// 界面编号
    /// </summary>
    public enum UIFormId
    {
        /// <summary>
        /// Undefined is 0, the default for any unset UIFormId. Every member carries an explicit
        /// number, so reordering them keeps each value unchanged, while renumbering one changes
        /// which screen that stored or passed number refers to.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// 登录界面
        /// </summary>
        GameForm = 1,

        /// <summary>
        /// 汉堡界面
        /// </summary>
        BurgerForm = 2,

        /// <summary>
        /// 界面(测试用)
        /// </summary>
        LevelUpForm = 3,

        /// <summary>
        /// 提示消息界面
        /// </summary>
        TipMessageForm = 4,

        /// <summary>
        /// 离线收入界面
        /// </summary>
        OfflineEarning = 5,

        /// <summary>
        /// 切换场景界面
        /// </summary>
        SwitchScene = 6,

        /// <summary>
        /// 商店界面
        /// </summary>
        ShopForm = 7,

        /// <summary>
        /// 设置界面
        /// </summary>
        SettingForm = 8,

        /// <summary>
        /// 评价界面
        /// </summary>
        ReviewForm = 9,

        /// <summary>
        /// 任务界面
        /// </summary>
        TaskForm = 10,

        /// <summary>
        /// 广告激励弹窗
        /// </summary>
        AdEarningForm = 11,

        /// <summary>
        /// 加载弹窗
        /// </summary>
        LoadingForm = 12,

        /// <summary>
        /// 新手礼包弹窗
        /// </summary>
        NewGiftForm = 13,

        /// <summary>
        /// 成就界面
        /// </summary>
        AchievementForm = 14,

        /// <summary>
        /// Boss界面
        /// </summary>
        BossForm = 15,

        /// <summary>
        /// 暂停界面
        /// </summary>
        PauseForm = 16,
        
        /// <summary>
        /// boss出场动画界面
        /// </summary>
        BossShowForm = 17,
        /// <summary>
        /// 收藏界面
        /// </summary>
        CollectionForm = 18,
    }
}
