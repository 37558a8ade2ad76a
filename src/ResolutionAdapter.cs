using UnityEngine;

namespace BurgerIdle
{
    /// <summary>
    /// Ratio of the screen size to the 1080 x 1920 design size, per axis; 1 on a design-size
    /// screen, and 1 when the screen reports no size.
    /// </summary>
    public static class ResolutionAdapter
    {
        public static float HorizontalScale => Screen.width > 0 ? Screen.width / Constant.Size.DesignWidth : 1f;

        public static float VerticalScale => Screen.height > 0 ? Screen.height / Constant.Size.DesignHeight : 1f;
    }
}
