namespace BurgerIdle
{
    /// <summary>
    /// Copper is 1, Silver 2, Golden 3, and 0 matches no chest kind.
    /// </summary>
    public enum TreasureType
    {
        Copper = 1, //铜制
        Silver, //银制
        Golden, //金制
    }
}
