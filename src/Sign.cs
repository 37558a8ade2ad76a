namespace BurgerIdle
{
    /// <summary>
    /// 正负号类枚举
    /// </summary>
    internal enum Sign
    {
        /// <summary>
        /// 正号
        /// </summary>
        Positive,

        /// <summary>
        /// 负号
        /// </summary>
        Negative
    }
}
