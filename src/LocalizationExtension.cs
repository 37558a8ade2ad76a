/*
 * Adds a LoadDictionary overload to LocalizationComponent that maps a dictionary name to its asset
 * through AssetUtility and loads it at the dictionary asset priority; a null or empty name only
 * logs a warning.
 */
using GameFramework;
using GameFramework.Localization;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public static class LocalizationExtension
    {
        public static void LoadDictionary(this LocalizationComponent localizationComponent, string dictionaryName, object userData = null)
        {
            if (string.IsNullOrEmpty(dictionaryName))
            {
                Log.Warning("Dictionary name is invalid.");
                return;
            }

            localizationComponent.LoadDictionary(dictionaryName, AssetUtility.GetDictionaryAsset(dictionaryName), Constant.AssetPriority.DictionaryAsset,
                userData);
        }
    }
}
