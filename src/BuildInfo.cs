namespace BurgerIdle
{
    /// <summary>
    /// 编译资源的信息。
    /// </summary>
    public class BuildInfo
    {
        /// <summary>
        /// 游戏版本号。
        /// </summary>
        public string GameVersion { get; set; }

        /// <summary>
        /// 游戏内部编号。
        /// </summary>
        public int InternalGameVersion { get; set; }

        /// <summary>
        /// 版本更新检查地址。
        /// </summary>
        public string CheckVersionUrl { get; set; }
    }
}
