namespace BurgerIdle
{
    /// <summary>
    /// 质量级别类型
    /// </summary>
    public enum QualityLevelType
    {
        /// <summary>
        /// 最快的质量
        /// </summary>
        Fastest = 0,

        /// <summary>
        /// 快质量
        /// </summary>
        Fast,

        /// <summary>
        /// 简单质量
        /// </summary>
        Simple,

        /// <summary>
        /// 良好质量
        /// </summary>
        Good,

        /// <summary>
        /// 漂亮质量
        /// </summary>
        Beautiful,

        /// <summary>
        /// 极致质量
        /// </summary>
        Fantastic
    }
}
