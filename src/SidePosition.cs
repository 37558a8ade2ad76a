namespace BurgerIdle
{
    /// <summary>
    /// 区域边方向的枚举
    /// </summary>
    public enum SidePosition
    {
        /// <summary>
        /// 未知方向
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 左边方向
        /// </summary>
        Left = 1,

        /// <summary>
        /// 右边方向
        /// </summary>
        Right = 2,

        /// <summary>
        /// 顶部方向
        /// </summary>
        Top = 3,

        /// <summary>
        /// 底部方向
        /// </summary>
        Bottom = 4
    }
}
