namespace BurgerIdle
{
    /// <summary>
    /// Challenge power-up, cast from the ChallengeItem Type column and saved as "Property_{value}",
    /// so the values are fixed from 1 to 4.
    /// </summary>
    public enum PropertyType
    {
        SpeedUpMaking = 1,
        GolderBuger = 2,
        VIPBurger = 3,
        SpeedUpConveyor = 4,
    }
}
