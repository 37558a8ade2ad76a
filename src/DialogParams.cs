namespace BurgerIdle
{
    /// <summary>
    /// Settings of a dialog opened with UIExtension.OpenDialog.
    /// </summary>
    public class DialogParams
    {
    }
}
