/*
 * Version check result: whether the update is forced, the latest version string, and the address
 * to fetch the update from.
 */
namespace BurgerIdle
{
    /// <summary>
    /// 游戏版本信息。
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// 获取是否强制更新游戏。
        /// </summary>
        public bool ForceGameUpdate { get; set; }
        
        public string LatestGameVersion { get; set; }
        public string GameUpdateUrl { get; set; }
    }
}
