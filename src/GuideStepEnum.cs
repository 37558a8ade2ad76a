namespace BurgerIdle
{
    /// <summary>
    /// Tutorial step. The value is saved as the key "Guide_{value}" and sent to analytics, so the
    /// values are fixed: 1 to 9 are the main steps (reset by value on a first run, with
    /// "Guide_1" as the first-run marker), 10 and up are the sub-steps. The number of names is the
    /// pass count of the guide achievement, so no placeholder member is declared.
    /// </summary>
    public enum GuideStepEnum
    {
        ClickConveyor = 1,
        BurgerLevelUp = 2,
        PlayerLevelTo3 = 3,
        PropertyLevelUp = 4,
        PlayerToTask = 5,
        PlayerToAd = 6,
        WorkStationOpen = 7,
        PlayerToMap = 8,
        PlayerToShop = 9,
        BurgerLevelUp_OpenForm = 10,
        PlayerToTask_Done = 11,
        PlayerToAd_Done = 12,
        PlayerToAchievement = 13,
        BossChallenge = 14,
    }
}
