namespace BurgerIdle
{
    /// <summary>
    /// Direction a conveyor carries its plates in.
    /// </summary>
    public enum ConveyorDirection
    {
        LeftToRight,
        RightToLeft,
        DownToUp,
    }
}
