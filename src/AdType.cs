namespace BurgerIdle
{
    /// <summary>
    /// Which reward video is played; it comes back unchanged in IAdSource.AdEvent.
    /// </summary>
    public enum AdType
    {
        GameFormRightAd,
        AdEarning,
        LevelUp,
        Offline,
        UnlockScene,
    }
}
