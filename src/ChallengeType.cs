namespace BurgerIdle
{
    /// <summary>
    /// Demand type of a ChallengeTask row, cast from its Type column, so the values are fixed from
    /// 1 to 3. SpecialValue is a burger id for the first two and a star count for StarBurgerCount.
    /// </summary>
    public enum ChallengeType
    {
        BurgerCount = 1,
        GoldenBurgerCount = 2,
        StarBurgerCount = 3,
    }
}
