namespace BurgerIdle
{
    /// <summary>
    /// Kind of a guide event. SystemToGame_StepDone goes from the guide to the game; the others
    /// go to the guide, which throws on any kind it does not handle.
    /// </summary>
    public enum GuideEventType
    {
        PlayerCanLevelUP,
        BurgerFormOpen,
        BurgerFormClose,
        TaskFormOpen,
        TaskFormClose,
        AdFormOpen,
        AdFormClose,
        OpenWorkStation,
        MapFormOpen,
        ShopFormOpen,
        AchievementFormOpen,
        SystemToGame_StepDone,
    }
}
