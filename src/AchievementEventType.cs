namespace BurgerIdle
{
    /// <summary>
    /// Kind of an AchievementSystemEvent; Data carries what the kind needs (a BigInteger gain for
    /// GetCoin and GetDiamond, the Customer for CustomerLeave, a Pair of multiplier and amount for
    /// EarningAdded).
    /// </summary>
    public enum AchievementEventType
    {
        GetCoin,
        GetDiamond,
        RefreshAchievement,
        NewAchievementLevel,
        OpenWorkStation,
        CustomerLeave,
        ClickFlag,
        EarningAdded,
    }
}
