/*
 * Lists the kinds a CommonEvent can carry. No member sets a value, so they run from 0 in
 * declaration order, and inserting a member renumbers every member after it.
 */
namespace BurgerIdle
{
    /// <summary>
    /// Kind of a CommonEvent; ProcedureMain handles every member.
    /// </summary>
    public enum CommonEventType
    {
        /// <summary>
        /// BackgroundReady is 0, the enum's default, so a kind that is never set reads as
        /// BackgroundReady.
        /// </summary>
        BackgroundReady,
        GameFormShown,
        PlayerLevelUpgrade,
        ConveyorSpeedChanged,
        CoinsSpent,
        BurgerFormClosed,
        GotLevelBonus,
        GotOfflineBonus,
        ShowFreshGift,
        ShowAdvBurger,
        ShowVipCustomer,
        BurgerReachMaxLevel,
        GotNewStar,
        ManualSpeedUp,
        PropertyUsed,
        StartChallenge,
        ChallengeOver,
        ChallengeFinished,
        ChallengeClaimed,
        TaskFormClosing,
        SwitchScene,
        SwitchFormShown,
        GotTreasureReward,
        LobbyManagerBought,
        DutyManagerBought,
        TmpEarningBought,
        SuperBurgerLevelUp,
        VipLevelUp,
        ChangeLanguage,
        DiamondChanged,
    }
}
