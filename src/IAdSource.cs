namespace BurgerIdle
{
    /// <summary>
    /// Whoever asked NORTETECManager.ShowRewardVideo for a reward video; it is told whether the
    /// video was watched to its end (played) or failed.
    /// </summary>
    public interface IAdSource
    {
        void AdEvent(bool played, AdType adType);
    }
}
