namespace BurgerIdle
{
    /// <summary>
    /// Kind of a BossShowEvent: the boss entity is shown, or the boss intro form has finished its
    /// animation and closed.
    /// </summary>
    public enum BossShowType
    {
        BossShown,
        BossAnimationCompleted,
    }
}
