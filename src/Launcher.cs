using System;
using GameFramework.Localization;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Builds what the launch scene holds: the UI canvas, the framework object with its components,
    /// procedures and groups, and the game's entry. The host and the tests start the game here; the
    /// frames that follow run the procedures from ProcedureSplash on.
    /// </summary>
    public static class Launcher
    {
        private static readonly string[] Procedures =
        {
            typeof(ProcedureSplash).FullName, typeof(ProcedureCheckVersion).FullName, typeof(ProcedurePreload).FullName,
            typeof(ProcedureChangeScene).FullName, typeof(ProcedureMenu).FullName, typeof(ProcedureMain).FullName
        };

        public static void Start()
        {
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();

            GameObject framework = new GameObject("GameFramework");
            framework.AddComponent<BaseComponent>().EditorResourceMode = true;
            framework.AddComponent<EventComponent>();
            framework.AddComponent<ResourceComponent>();
            framework.AddComponent<DataTableComponent>();
            framework.AddComponent<ConfigComponent>();
            SettingComponent setting = framework.AddComponent<SettingComponent>();
            // The language chosen in the settings applies from the start, before the dictionary loads.
            framework.AddComponent<LocalizationComponent>().Language =
                Enum.Parse<Language>(setting.GetString(Constant.Setting.Language, Language.English.ToString()));
            framework.AddComponent<ObjectPoolComponent>();

            UIComponent ui = framework.AddComponent<UIComponent>();
            ui.InstanceRoot = canvas.transform;
            ui.AddUIGroup("Default", 0);

            EntityComponent entity = framework.AddComponent<EntityComponent>();
            entity.AddEntityGroup("BackgroundGroup");
            entity.AddEntityGroup("HamburgGroup");
            entity.AddEntityGroup("Customer");

            SoundComponent sound = framework.AddComponent<SoundComponent>();
            sound.AddSoundGroup("Music");
            sound.AddSoundGroup("Sound");
            sound.GetSoundGroup("Music").Mute = setting.GetBool(Constant.Setting.MusicMuted);
            sound.GetSoundGroup("Sound").Mute = setting.GetBool(Constant.Setting.SoundMuted);

            framework.AddComponent<PersistentDataComponent>();

            ProcedureComponent procedure = framework.AddComponent<ProcedureComponent>();
            procedure.AvailableProcedureTypeNames = Procedures;
            procedure.EntranceProcedureTypeName = typeof(ProcedureSplash).FullName;

            new GameObject("GameEntry").AddComponent<GameEntry>();
        }
    }
}
