/*
 * Adds a LoadConfig overload to the framework's ConfigComponent that takes only a config name,
 * resolves its asset path and load priority through AssetUtility and Constant, and turns a null or
 * empty name into a warning without loading.
 */
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.Config;
using GameFramework.Resource;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle

{
    public static class ConfigExtension
    {
        public static void LoadConfig(this ConfigComponent configComponent, string configName, object userData = null)
        {
            if (string.IsNullOrEmpty(configName))
            {
                Log.Warning("Config name is invalid.");
                return;
            }

            configComponent.LoadConfig(configName, AssetUtility.GetConfigAsset(configName), Constant.AssetPriority.ConfigAsset,
                userData);
        }
    }
}
