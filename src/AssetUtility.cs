/*
 * Turns a bare asset name into its full project path by putting it into one fixed folder and
 * extension with Utility.Text.Format. The name is inserted unchanged, so a name that carries a
 * subfolder lands one level deeper. Only the dictionary path also reads state, the current
 * localization language, so its result can change between calls.
 */
using GameFramework;

namespace BurgerIdle
{
    /// <summary>
    /// Builds the asset paths of the game's data, views and art, all under Assets/GameMain.
    /// Views and effects are .prefab files, data and text are .txt files.
    /// </summary>
    public static class AssetUtility
    {
        public static string GetConfigAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Configs/{0}.txt", assetName);
        }

        public static string GetDataTableAsset(string assetName)
        {
            // DataTableExtension.LoadDataTable passes the table name here, so the UIForm table,
            // read into DRUIForm rows, loads from Assets/GameMain/DataTables/UIForm.txt.
            return Utility.Text.Format("Assets/GameMain/DataTables/{0}.txt", assetName);
        }

        /// <summary>
        /// One dictionary folder per language, for the language currently set.
        /// </summary>
        public static string GetDictionaryAsset(string assetName)
        {
            // The language's enum name is the folder, e.g. English gives
            // Assets/GameMain/Localization/English/Dictionaries/{name}.txt. It is read on each
            // call, so a call after a language change points at the new language's folder;
            // Launcher sets the language from the settings before any dictionary loads.
            return Utility.Text.Format("Assets/GameMain/Localization/{0}/Dictionaries/{1}.txt", GameEntry.Localization.Language.ToString(), assetName);
        }

        public static string GetFontAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Fonts/{0}.ttf", assetName);
        }

        public static string GetSoundAsset(string assetName)
        {
            // Sounds and music differ in extension, .wav here and .mp3 below, so a track must be
            // saved in the format of the method that loads it.
            return Utility.Text.Format("Assets/GameMain/Sounds/{0}.wav", assetName);
        }

        public static string GetMusicAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Music/{0}.mp3", assetName);
        }

        /// <summary>
        /// The name may carry a folder, "Item/" or "Boss/".
        /// </summary>
        public static string GetEntityAsset(string assetName)
        {
            // For example "Item/Coin" gives Assets/GameMain/Entities/Item/Coin.prefab.
            return Utility.Text.Format("Assets/GameMain/Entities/{0}.prefab", assetName);
        }

        public static string GetVipBurgerAsset(string assetName)
        {
            // Gives the same path as GetEntityAsset("VipBurger/" + name).
            return Utility.Text.Format("Assets/GameMain/Entities/VipBurger/{0}.prefab", assetName);
        }

        public static string GetEffectAssets(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Effects/{0}.prefab", assetName);
        }

        public static string GetUIFormAsset(string assetName)
        {
            // Forms, items and burgers of the UI each have their own prefab folder under
            // Assets/GameMain/UI.
            return Utility.Text.Format("Assets/GameMain/UI/UIForms/{0}.prefab", assetName);
        }

        public static string GetUIItemAssets(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/UI/UIItems/{0}.prefab", assetName);
        }

        public static string GetUIBurgerAssets(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/UI/UIBurgers/{0}.prefab", assetName);
        }

        public static string GetUITextureAssets(string assetName)
        {
            // UI textures sit under UI/UITextures, while scene, package, flag, customer and burger
            // item textures sit in their own folders under Assets/GameMain/Textures; all of them
            // are .png.
            return Utility.Text.Format("Assets/GameMain/UI/UITextures/{0}.png", assetName);
        }

        public static string GetSceneTextureAssets(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Textures/Scenes/{0}.png", assetName);
        }

        public static string GetPackageAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Textures/Packages/{0}.png", assetName);
        }

        public static string GetFlagAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Textures/Flags/{0}.png", assetName);
        }

        public static string GetCustomerAssets(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Textures/Customers/{0}.png", assetName);
        }

        public static string GetBurgerItemAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Textures/BurgerItems/{0}.png", assetName);
        }
    }
}
