namespace BurgerIdle
{
    /// <summary>
    /// Kind of a BossChallengeEvent; ExtraData is the challenge length in seconds for TimeInit, a
    /// Pair of float and int for TimeTick, and the boss value so far (BigInteger) for
    /// BossValueUpdate.
    /// </summary>
    public enum ChallengeEventType
    {
        TimeInit,
        TimeTick,
        BossValueUpdate,
    }
}
