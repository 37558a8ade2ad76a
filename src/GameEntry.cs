using GameFramework;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Static entry to the framework components. It sits on the launch object; its Start fills the
    /// statics from the registered components, which happens before the procedure component starts
    /// the entrance procedure at the end of that frame.
    /// </summary>
    public class GameEntry : MonoBehaviour
    {
        public static BaseComponent Base { get; private set; }

        public static ConfigComponent Config { get; private set; }

        public static DataTableComponent DataTable { get; private set; }

        public static EntityComponent Entity { get; private set; }

        public static EventComponent Event { get; private set; }

        public static LocalizationComponent Localization { get; private set; }

        public static ObjectPoolComponent ObjectPool { get; private set; }

        public static ResourceComponent Resource { get; private set; }

        public static SettingComponent Setting { get; private set; }

        public static SoundComponent Sound { get; private set; }

        public static UIComponent UI { get; private set; }

        public static PersistentDataComponent PersistentData { get; private set; }

        private void Start()
        {
            InitBuiltinComponents();
            InitCustomComponents();
        }

        private static void InitBuiltinComponents()
        {
            Base = UnityGameFramework.Runtime.GameEntry.GetComponent<BaseComponent>();
            Config = UnityGameFramework.Runtime.GameEntry.GetComponent<ConfigComponent>();
            DataTable = UnityGameFramework.Runtime.GameEntry.GetComponent<DataTableComponent>();
            Entity = UnityGameFramework.Runtime.GameEntry.GetComponent<EntityComponent>();
            Event = UnityGameFramework.Runtime.GameEntry.GetComponent<EventComponent>();
            Localization = UnityGameFramework.Runtime.GameEntry.GetComponent<LocalizationComponent>();
            ObjectPool = UnityGameFramework.Runtime.GameEntry.GetComponent<ObjectPoolComponent>();
            Resource = UnityGameFramework.Runtime.GameEntry.GetComponent<ResourceComponent>();
            Setting = UnityGameFramework.Runtime.GameEntry.GetComponent<SettingComponent>();
            Sound = UnityGameFramework.Runtime.GameEntry.GetComponent<SoundComponent>();
            UI = UnityGameFramework.Runtime.GameEntry.GetComponent<UIComponent>();
            // The framework reads and writes JSON (saved achievements, version files) through the
            // game's LitJson helper.
            Utility.Json.SetJsonHelper(new LitJsonHelper());
        }

        private static void InitCustomComponents()
        {
            PersistentData = UnityGameFramework.Runtime.GameEntry.GetComponent<PersistentDataComponent>();
        }

        /// <summary>
        /// Closes the loading overlay once the main form is up. Does nothing when no overlay is
        /// open.
        /// </summary>
        public static void UnloadSplash()
        {
            if (Global.LoadingForm == null)
            {
                return;
            }

            LoadingForm loadingForm = Global.LoadingForm;
            Global.LoadingForm = null;
            loadingForm.Close();
        }
    }
}
