// A replacement of the Game Framework: base, sound, setting and object-pool components.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.ObjectPool
{
    public abstract class ObjectPoolBase
    {
        protected ObjectPoolBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// FullName is just the name in this stub; the framework's object pool joins the pooled
        /// object type and the name.
        /// </summary>
        public string FullName => Name;

        /// <summary>Destroys every object that the pool keeps and nobody uses.</summary>
        public abstract void ReleaseAllUnused();
    }
}

namespace GameFramework.Sound
{
    public sealed class PlaySoundParams
    {
        public int Priority { get; set; }
        public bool Loop { get; set; }
        public float VolumeInSoundGroup { get; set; }
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework.ObjectPool;
    using GameFramework.Sound;

    /// <summary>Instances of views (forms, entities) kept by asset name for reuse after they close or hide.</summary>
    internal sealed class InstancePool : ObjectPoolBase
    {
        internal static readonly List<InstancePool> All = new List<InstancePool>();

        private readonly Dictionary<string, List<GameObject>> m_Unused = new Dictionary<string, List<GameObject>>();

        public InstancePool(string name, MonoBehaviour owner) : base(name)
        {
            Owner = owner;
            All.Add(this);
        }

        public MonoBehaviour Owner { get; }

        public GameObject Spawn(string assetName)
        {
            if (m_Unused.TryGetValue(assetName, out List<GameObject> unused))
            {
                while (unused.Count > 0)
                {
                    GameObject instance = unused[0];
                    unused.RemoveAt(0);
                    if (instance != null)
                    {
                        return instance;
                    }
                }
            }
            return null;
        }

        public void Unspawn(string assetName, GameObject instance)
        {
            if (!m_Unused.TryGetValue(assetName, out List<GameObject> unused))
            {
                unused = new List<GameObject>();
                m_Unused.Add(assetName, unused);
            }
            unused.Add(instance);
        }

        public override void ReleaseAllUnused()
        {
            foreach (List<GameObject> unused in m_Unused.Values)
            {
                foreach (GameObject instance in unused)
                {
                    if (instance != null)
                    {
                        UnityEngine.Object.Destroy(instance);
                    }
                }
                unused.Clear();
            }
        }
    }

    public sealed class ObjectPoolComponent : GameFrameworkComponent
    {
        /// <summary>The first pool that matches; the UI component's pool is named "UI Instance Pool".</summary>
        public ObjectPoolBase GetObjectPool(Predicate<ObjectPoolBase> condition)
        {
            foreach (InstancePool pool in InstancePool.All)
            {
                if (pool.Owner != null && condition(pool))
                {
                    return pool;
                }
            }
            return null;
        }
    }

    public sealed class BaseComponent : GameFrameworkComponent
    {
        private float m_GameSpeed = 1f;
        private float m_GameSpeedBeforePause = 1f;

        /// <summary>Assets are read straight from the project's files.</summary>
        public bool EditorResourceMode { get; set; } = true;

        public float GameSpeed
        {
            get => m_GameSpeed;
            set
            {
                m_GameSpeed = value >= 0f ? value : 0f;
                Time.timeScale = m_GameSpeed;
            }
        }

        public bool IsGamePaused => m_GameSpeed <= 0f;

        public void PauseGame()
        {
            if (IsGamePaused)
            {
                return;
            }
            m_GameSpeedBeforePause = GameSpeed;
            GameSpeed = 0f;
        }

        public void ResumeGame()
        {
            if (!IsGamePaused)
            {
                return;
            }
            GameSpeed = m_GameSpeedBeforePause;
        }

        protected override void Awake()
        {
            base.Awake();
            Time.timeScale = m_GameSpeed;
        }
    }

    /// <summary>Settings kept in PlayerPrefs.</summary>
    public sealed class SettingComponent : GameFrameworkComponent
    {
        public bool GetBool(string settingName, bool defaultValue = false) => PlayerPrefs.GetInt(settingName, defaultValue ? 1 : 0) != 0;
        public void SetBool(string settingName, bool value) => PlayerPrefs.SetInt(settingName, value ? 1 : 0);
        public string GetString(string settingName, string defaultValue = null) => PlayerPrefs.GetString(settingName, defaultValue);
        public void SetString(string settingName, string value) => PlayerPrefs.SetString(settingName, value);
        public void Save() => PlayerPrefs.Save();
    }

    public sealed class SoundGroup
    {
        public bool Mute { get; set; }
    }

    /// <summary>A stand-in for the audio device: it keeps the sound groups, hands out serial ids and plays nothing.</summary>
    public sealed class SoundComponent : GameFrameworkComponent
    {
        private readonly Dictionary<string, SoundGroup> m_Groups = new Dictionary<string, SoundGroup>();
        private int m_Serial;

        public bool AddSoundGroup(string soundGroupName)
        {
            if (m_Groups.ContainsKey(soundGroupName))
            {
                return false;
            }
            m_Groups.Add(soundGroupName, new SoundGroup());
            return true;
        }

        public SoundGroup GetSoundGroup(string soundGroupName)
        {
            return m_Groups.TryGetValue(soundGroupName, out SoundGroup group) ? group : null;
        }

        /// <summary>Returns the serial id of the sound; an unknown group logs a warning and plays nothing.</summary>
        public int PlaySound(string soundAssetName, string soundGroupName, int priority, PlaySoundParams playSoundParams, Entity bindingEntity, object userData)
        {
            if (GetSoundGroup(soundGroupName) == null)
            {
                Log.Warning("Play sound failure, sound group '{0}' does not exist.", soundGroupName);
            }
            return ++m_Serial;
        }

        /// <summary>Nothing plays, so there is nothing to stop.</summary>
        public void StopSound(int serialId)
        {
        }
    }
}
