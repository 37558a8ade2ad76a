/*
 * Keeps the game's saved settings and progress in Unity PlayerPrefs, with one in-memory dictionary
 * per value type in front of it. Each typed getter reads PlayerPrefs only on its first miss and
 * then serves the cached value. Each setter updates the cache and, unless the key is marked
 * memory-only, writes PlayerPrefs at once. The game-specific accessors build keys from format
 * strings and route through these typed calls. Several of them also consult GameEntry data tables
 * or fire achievement events. Synchronize pushes the cache back to PlayerPrefs, and Clear wipes
 * both the cache and PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameFramework;
using UnityEngine;

namespace BurgerIdle
{
    public sealed class PersistentDataComponent : UnityGameFramework.Runtime.GameFrameworkComponent
    {
        /// <summary>
        /// One cache per value type, keyed by the PlayerPrefs key. The same key could sit in
        /// several caches, and Remove and Clear purge all of them together.
        /// </summary>
        private Dictionary<string, int> m_CachedIntData = new Dictionary<string, int>();
        private Dictionary<string, bool> m_CachedBoolData = new Dictionary<string, bool>();
        private Dictionary<string, float> m_CachedFloatData = new Dictionary<string, float>();
        private Dictionary<string, string> m_CachedStringData = new Dictionary<string, string>();
        /// <summary>
        /// Keys whose values live only in the cache. Synchronize skips them. A key stays listed
        /// until Remove or Clear runs, even if a later set call omits the flag.
        /// </summary>
        private List<string> m_OnlyInMemoryKeys = new List<string>();

        public PersistentDataComponent()
        {
        }

        public bool OnlyCachedInMemory(string key)
        {
            return m_OnlyInMemoryKeys.Contains(key);
        }

        /// <summary>
        /// Checks before adding so the list holds each key once.
        /// </summary>
        private void AddOnlyInMemoryKey(string key)
        {
            if (!OnlyCachedInMemory(key))
            {
                m_OnlyInMemoryKeys.Add(key);
            }
        }

        /// <summary>
        /// The first call fixes the cached value. If nothing is stored, the default passed on that
        /// first call is cached, and later calls with a different default still return it.
        /// </summary>
        public bool GetBoolValue(string key, bool defaultValue = false)
        {
            if (!m_CachedBoolData.ContainsKey(key))
            {
                bool value = GetPlayerPrefsBool(key, defaultValue);
                m_CachedBoolData.Add(key, value);
            }
            return m_CachedBoolData[key];
        }

        /// <summary>
        /// With onlyInMemory set, PlayerPrefs keeps its old value, so the next launch reads back
        /// whatever was last persisted.
        /// </summary>
        public void SetBoolValue(string key, bool value, bool onlyInMemory = false)
        {
            if (onlyInMemory)
            {
                AddOnlyInMemoryKey(key);
            }
            else
            {
                SavePlayerPrefsBool(key, value);
            }
            m_CachedBoolData[key] = value;
        }

        /// <summary>
        /// Same read-through cache as the bool getter: PlayerPrefs is queried once per key, with
        /// the default cached when the key is absent.
        /// </summary>
        public int GetIntValue(string key, int defaultValue = 0)
        {
            if (!m_CachedIntData.ContainsKey(key))
            {
                int value = PlayerPrefs.GetInt(key, defaultValue);
                m_CachedIntData.Add(key, value);
            }
            return m_CachedIntData[key];
        }

        public void SetIntValue(string key, int value, bool onlyInMemory = false)
        {
            m_CachedIntData[key] = value;
            if (onlyInMemory)
            {
                AddOnlyInMemoryKey(key);
            }
            else
            {
                PlayerPrefs.SetInt(key, value);
            }
        }

        /// <summary>
        /// Takes no default. A missing key returns null without caching the miss, so PlayerPrefs is
        /// asked again on every call until a value is set.
        /// </summary>
        public string GetStringValue(string key)
        {
            if (!m_CachedStringData.ContainsKey(key))
            {
                if (PlayerPrefs.HasKey(key))
                    m_CachedStringData.Add(key, PlayerPrefs.GetString(key));
                else return null;
            }
            return m_CachedStringData[key];
        }

        public void SetStringValue(string key, string value, bool onlyInMemory = false)
        {
            if (onlyInMemory)
            {
                AddOnlyInMemoryKey(key);
            }
            else
            {
                PlayerPrefs.SetString(key, value);
            }
            m_CachedStringData[key] = value;
        }

        public float GetFloatValue(string key, float defaultValue = 0)
        {
            if (!m_CachedFloatData.ContainsKey(key))
            {
                float value = PlayerPrefs.GetFloat(key, defaultValue);
                m_CachedFloatData.Add(key, value);
            }
            return m_CachedFloatData[key];
        }

        /// <summary>
        /// The incoming int is widened to float for both PlayerPrefs and the cache.
        /// </summary>
        public void SetFloatValue(string key, int value, bool onlyInMemory = false)
        {
            if (onlyInMemory)
            {
                AddOnlyInMemoryKey(key);
            }
            else
            {
                PlayerPrefs.SetFloat(key, value);
            }
            m_CachedFloatData[key] = value;
        }

        /// <summary>
        /// Bools are stored as ints. Any non-zero value reads as true, and the default is mapped to
        /// 1 or 0 before the lookup.
        /// </summary>
        public bool GetPlayerPrefsBool(string key, bool defaultValue = false)
        {
            var value = PlayerPrefs.GetInt(key, defaultValue ? 1 : 0);
            return value == 0 ? false : true;
        }

        public void SavePlayerPrefsBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        private const string kIsFirstOpen = "FirstOpen";
        /// <summary>
        /// Returns true until a value has been stored under the key.
        /// </summary>
        public bool IsFirstOpen()
        {
            return GetBoolValue(kIsFirstOpen, true);
        }

        public void SetFirstOpen(bool value)
        {
            SetBoolValue(kIsFirstOpen, value);
            SavePlayerPrefsBool(kIsFirstOpen, value);
        }

        private const string kLevelFormat = "Level_{0}";
        /// <summary>
        /// Level 1 is unlocked whatever is stored. Other levels default to true, which here means
        /// locked.
        /// </summary>
        public bool GetLevelLockState(int levelId, bool defaultValue = true)
        {
            if (levelId == 1)
                return false;
            string key = string.Format(kLevelFormat, levelId);
            return GetBoolValue(key, defaultValue);
        }

        public void SetLevelLockState(int levelId, bool value)
        {
            string key = string.Format(kLevelFormat, levelId);
            SetBoolValue(key, value);
        }

        /// <summary>
        /// Passing null checks every DRScene id. The table's smallest id is always included even if
        /// it is not 1, and output order follows the input. Example: ids 1, 2, 3 with only Level_3
        /// stored as false gives [1, 3].
        /// </summary>
        public int[] GetUnlockLevels(IEnumerable<int> levelIds = null)
        {
            if (levelIds == null)
                levelIds = GameEntry.DataTable.GetDataTable<DRScene>().Select(p => p.Id);
            var firstLevelId = GameEntry.DataTable.GetDataTable<DRScene>().Min(p => p.Id);
            List<int> levelList = new List<int>();
            foreach (var id in levelIds)
            {
                if (firstLevelId == id) { levelList.Add(id); continue; }
                bool isLock = GetLevelLockState(id);
                if (!isLock)
                    levelList.Add(id);
            }
            return levelList.ToArray();
        }

        /// <summary>
        /// Scans the rows from last to first and returns the first unlocked id. The result
        /// therefore depends on the table's row order. It is 0 only when no row is unlocked.
        /// </summary>
        public int GetMaxUnlockLevelId()
        {
            DRScene[] drScenes = GameEntry.DataTable.GetDataTable<DRScene>().GetAllDataRows();
            int sceneId = 0;
            for (int i = drScenes.Length - 1; i >= 0; i--)
            {
                if (!GetLevelLockState(drScenes[i].Id))
                {
                    sceneId = drScenes[i].Id;
                    break;
                }
            }
            return sceneId;
        }

        private const string kMaterialFormat = "Material_{0}";
        public bool GetMaterialLockState(int materialId, bool defaultValue = true)
        {
            string key = string.Format(kMaterialFormat, materialId);
            return GetBoolValue(key, defaultValue);
        }

        public void SetMaterialLockState(int materialId, bool value)
        {
            string key = string.Format(kMaterialFormat, materialId);
            SetBoolValue(key, value);
        }

        private const string kCoinCount = "CoinCount";
        /// <summary>
        /// Coins are kept as a string so values larger than an int survive. With nothing stored,
        /// the first comma-separated field of the DRParam row looked up by name is used, or 0 if
        /// that row is missing. Example: a value of "100,5" gives 100 coins.
        /// </summary>
        public BigInteger GetCoinCount()
        {
            string key = kCoinCount;
            string strValue = GetStringValue(key);
            var drParam = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow((p) => p.Name == "Defalut_Resource");
            if (strValue == null)
            {
                if (drParam != null)
                {
                    var strs = drParam.Value.Split(',');
                    return int.Parse(strs[0]);
                }
                return 0;
            }
            return new BigInteger(strValue);
        }

        public void SetCoinCount(BigInteger count)
        {
            string key = kCoinCount;
            // The gap is taken from the old balance before the write below. Writing first would
            // always make the gap zero.
            var gap = count - GetCoinCount();
            if (gap > 0)
            {
                // Only increases fire an event, carrying the amount gained. The event object comes
                // from ReferencePool and is handed to GameEntry.Event.Fire.
                AchievementSystemEvent eventArgs = ReferencePool.Acquire<AchievementSystemEvent>();
                eventArgs.Type = AchievementEventType.GetCoin;
                eventArgs.Data = gap;
                GameEntry.Event.Fire(this, eventArgs);
            }
            SetStringValue(key, count.ToString());
        }

        public BigInteger GetScore()
        {
            string key = "TotalScore";
            string strValue = GetStringValue(key);
            if (strValue == null)
            {
                return 0;
            }
            return new BigInteger(strValue);
        }

        public void SetScore(BigInteger score)
        {
            string key = "TotalScore";
            SetStringValue(key, score.ToString());
        }

        private const string kDiamondCount = "DiamondCount";
        public int GetDiamondCount()
        {
            // -1 marks a balance never stored, so it is distinct from a real 0. When -1 is found,
            // the second field of the same parameter row is used. Example: "100,5" gives 5. If
            // that row is missing, -1 is returned.
            var count = GetIntValue(kDiamondCount, -1);
            if (count < 0)
            {
                var drParam = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow((p) => p.Name == "Defalut_Resource");
                if (drParam != null)
                {
                    var strs = drParam.Value.Split(',');
                    return int.Parse(strs[1]);
                }
            }
            return count;
        }

        public void SetDiamondCount(int count)
        {
            // As with coins, the gap is measured before saving. Example: going from 5 to 8 fires
            // an event with 3, while going from 8 to 3 fires none.
            BigInteger gap = count - GetDiamondCount();
            if (gap > 0)
            {
                AchievementSystemEvent eventArgs = ReferencePool.Acquire<AchievementSystemEvent>();
                eventArgs.Type = AchievementEventType.GetDiamond;
                eventArgs.Data = gap;
                GameEntry.Event.Fire(this, eventArgs);
            }
            SetIntValue(kDiamondCount, count);
        }

        public int GetWatchUnlockAdCount(int sceneId)
        {
            string key = $"WatchUnlockAd_Count_{sceneId}";
            return GetIntValue(key, 0);
        }

        public void SetWatchUnlockAdCount(int cnt, int sceneId)
        {
            string key = $"WatchUnlockAd_Count_{sceneId}";
            SetIntValue(key, cnt);
        }

        private const string kHamburgCountInLevelFormat = "HamburgCountInLevel_{0}";
        private const string kLevelPointsFormat = "Level_{0}_Points";
        public int GetLevelPoints(int levelId)
        {
            string key = string.Format(kLevelPointsFormat, levelId);
            return GetIntValue(key, 0);
        }

        public void SetLevelPoints(int levelId, int points)
        {
            string key = string.Format(kLevelPointsFormat, levelId);
            SetIntValue(key, points);
        }

        private const string kTargetStateFormat = "Level_{0}_Target_{1}_State";
        public int GetTargetState(int levelId, int targetId)
        {
            string key = string.Format(kTargetStateFormat, levelId, targetId);
            return GetIntValue(key, 0);
        }

        public int GetHamburgCountInLevel(int level)
        {
            string key = string.Format(kHamburgCountInLevelFormat, level);
            return GetIntValue(key, 0);
        }

        public void SetHamburgCountInLevel(int level, int count)
        {
            string key = string.Format(kHamburgCountInLevelFormat, level);
            SetIntValue(key, count);
        }

        private const string kCurrentLevel = "CurrentLevel";
        /// <summary>
        /// Defaults to 1. Several scene-scoped accessors below fall back to this value when given
        /// sceneId 0.
        /// </summary>
        public int GetCurrentLevel()
        {
            return GetIntValue(kCurrentLevel, 1);
        }
        public void SetCurrentLevel(int level)
        {
            SetIntValue(kCurrentLevel, level);
        }

        private const string kDecorationInLevelFormat = "Decoration_{0}_InLevel_{1}";
        private const string kUsedDecorationFormat = "UsedDecoration_{0}";
        private const string kDecorationFormat = "Decoration_{0}";
        public int GetUsedConveyorId()
        {
            return 10101;
        }
        public void SetUsedConveyorId(int id)
        {
            SetIntValue("Used_ConveyorId", id);
        }
        public bool GetDecorationLockState(int decorationId, bool defaultValue = true)
        {
            string key = string.Format(kDecorationFormat, decorationId);
            return GetBoolValue(key, defaultValue);
        }

        public void SetDecorationLockState(int decorationId, bool value)
        {
            string key = string.Format(kDecorationFormat, decorationId);
            SetBoolValue(key, value);
        }

        private const string kLevelHighestScore = "Level_{0}_Highest_Score";
        public void SetLevelHighestScore(int levelId, int score)
        {
            SetIntValue(string.Format(kLevelHighestScore, levelId), score);
        }

        public int GetLevelHighestScore(int levelId)
        {
            // Here a levelId of 0 stands for the current level.
            if (levelId == 0) levelId = GetCurrentLevel();
            return GetIntValue(string.Format(kLevelHighestScore, levelId), 0);
        }

        private const string kHamburgTopInLevelFormat = "HamburgTopInLevel_{0}";
        private const string kUsedHamburgTop = "UseHamburgTop";
        public void SetUsedHamburgTop(int id)
        {
            SetIntValue(kUsedHamburgTop, id);
        }

        public void SetOfflineLevel(int level)
        {
            SetIntValue("Offline_EarningLevel", level);
        }

        public int GetOfflineLevel()
        {
            return GetIntValue("Offline_EarningLevel");
        }

        public void SetPerfectLevel(int level)
        {
            SetIntValue("Perfect_Level", level);
        }

        public int GetPerfectLevel()
        {
            return GetIntValue("Perfect_Level");
        }

        public void SetChallengeTimeLevel(int level)
        {
            SetIntValue("Challenge_TimeLevel", level);
        }

        public int GetChallengeTimeLevel()
        {
            return GetIntValue("Challenge_TimeLevel");
        }

        public void SetGuideStep(int step)
        {
            SetIntValue("Guide_Step", step);
        }

        /// <summary>
        /// Defaults to 1 rather than 0 when no step has been saved.
        /// </summary>
        public int GetGuideStep()
        {
            return GetIntValue("Guide_Step", 1);
        }

        public void SetGuide5FinishedType(int type)
        {
            SetIntValue("Guide5_Type", type);
        }
        public int GetGuide5FinishedType()
        {
            return GetIntValue("Guide5_Type");
        }

        private const string kShouldShowTargetTip = "ShouldShowTargetTip";
        public bool ShouldShowTargetTip()
        {
            return GetBoolValue(kShouldShowTargetTip, false);
        }

        /// <summary>
        /// Saved memory-only, so the tip flag is never persisted and reads false after every
        /// restart.
        /// </summary>
        public void SetShouldShowTargetTip(bool value)
        {
            SetBoolValue(kShouldShowTargetTip, value, true);
        }

        /// <summary>
        /// 返回用户等级
        /// </summary>
        public int GetPlayerLevel()
        {
            return GetIntValue("Player_Level", 0);
        }

        /// <summary>
        /// 设置玩家等级
        /// </summary>
        public void SetPlayerLevel(int level)
        {
            // The level is saved before the SDK report below. If the component lookup fails, the
            // new level is already cached and written.
            SetIntValue("Player_Level", level);

            // Saving the level also reports it to the SDK manager. This needs Global.SDKManager to
            // carry an NORTETECManager component.
            NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
            sdkManager.SendPlayerLevelMessage(level.ToString());
        }

        /// <summary>
        /// 是否已领取宝箱
        /// </summary>
        /// <param name="treasureType">1-2-3-4</param>
        public bool GotBoxReward(int treasureType, int sceneId)
        {
            // One flag per treasure type and scene. It is only ever set to true.
            string key = string.Format("BoxReward_Flag{0}_Sid{1}", treasureType, sceneId);
            return GetBoolValue(key, false);
        }

        public void SetBoxReward(int treasureType, int sceneId)
        {
            string key = string.Format("BoxReward_Flag{0}_Sid{1}", treasureType, sceneId);
            SetBoolValue(key, true);
        }

        public void SetAdvBurgerShown(int burgerId)
        {
            string key = string.Format("AdvBurgerShown_{0}", burgerId);
            SetBoolValue(key, true);
        }

        public bool AdvBurgerShown(int burgerId)
        {
            string key = string.Format("AdvBurgerShown_{0}", burgerId);
            return GetBoolValue(key);
        }

        public void SetVipShown(int customerId)
        {
            string key = string.Format("VipShown_{0}", customerId);
            SetBoolValue(key, true);
        }

        public bool VipShown(int customerId)
        {
            string key = string.Format("VipShown_{0}", customerId);
            return GetBoolValue(key);
        }

        public int GetBurgerLevel(int burgerId)
        {
            string key = string.Format("Burger{0}_Level", burgerId);
            return GetIntValue(key, 1);
        }

        public void SetBurgerLevel(int burgerId, int level)
        {
            string key = string.Format("Burger{0}_Level", burgerId);
            SetIntValue(key, level);
        }

        public int GetBurgerPriceLevel(int sceneId = 0)
        {
            // Example: with current level 3, calling with sceneId 0 reads UpgradePriceLevel_3. The
            // same fallback applies to the speed and customer upgrade keys.
            int scene = sceneId == 0 ? GetCurrentLevel() : sceneId;
            string key = string.Format("UpgradePriceLevel_{0}", scene);
            return GetIntValue(key, 0);
        }

        public void SetBurgerPriceLevel(int level, int sceneId = 0)
        {
            int scene = sceneId == 0 ? GetCurrentLevel() : sceneId;
            string key = string.Format("UpgradePriceLevel_{0}", scene);
            SetIntValue(key, level);
        }

        public int GetSpeedLevel(int sceneId = 0)
        {
            int scene = sceneId == 0 ? GetCurrentLevel() : sceneId;
            string key = string.Format("UpgradeSpeedLevel_{0}", scene);
            return GetIntValue(key, 0);
        }

        public void SetSpeedLevel(int level, int sceneId = 0)
        {
            int scene = sceneId == 0 ? GetCurrentLevel() : sceneId;
            string key = string.Format("UpgradeSpeedLevel_{0}", scene);
            SetIntValue(key, level);
        }

        public int GetCustomerUpgradeLevel(int sceneId = 0)
        {
            int scene = sceneId == 0 ? GetCurrentLevel() : sceneId;
            string key = string.Format("CustomerUpgradeLevel_{0}", scene);
            return GetIntValue(key, 0);
        }

        public void SetCustomerUpgradeLevel(int level, int sceneId = 0)
        {
            int scene = sceneId == 0 ? GetCurrentLevel() : sceneId;
            string key = string.Format("CustomerUpgradeLevel_{0}", scene);
            SetIntValue(key, level);
        }

        public bool WorkStationIsUnlock(int stationIndex, int sceneId)
        {
            // Station 0 counts as unlocked without any stored flag.
            if (stationIndex == 0)
                return true;
            string key = $"WorkStationStatus{stationIndex}_SceneId{sceneId}";
            return GetBoolValue(key);
        }

        public bool WorkStationCanUnlock(int stationIndex, int sceneId)
        {
            // Station 0 is rejected here. UnlockWorkStation handles it before calling.
            if (stationIndex == 0)
                throw new Exception("Invalid station index");
            bool isUnlocked = GameEntry.PersistentData.WorkStationIsUnlock(stationIndex, sceneId);
            if (isUnlocked)
                return false;
            int playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            // The scene's non-ad burgers are ordered by id, and the station index picks the burger
            // at that zero-based position. Example: burgers 101, 102, 103 make station 2 map to
            // 103. It unlocks once the player level reaches that burger's NeedPlayerLevel, and an
            // index past the end returns false.
            var burgers = GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == sceneId && p.IsAdvBurger == 0).OrderBy(p => p.Id);
            if (stationIndex >= burgers.Count()) return false;
            var burger = burgers.ElementAt(stationIndex);
            if (burger.NeedPlayerLevel <= playerLevel)
                return true;
            return false;
        }

        /// <summary>
        /// Returns false both when the station is already unlocked and when the level requirement
        /// is unmet. It writes the flag only on success.
        /// </summary>
        public bool UnlockWorkStation(int stationIndex, int sceneId)
        {
            if (stationIndex == 0)
                return true;
            if (WorkStationCanUnlock(stationIndex, sceneId))
            {
                string key = $"WorkStationStatus{stationIndex}_SceneId{sceneId}";
                SetBoolValue(key, true);
                return true;
            }
            return false;
        }

        public bool GetNewPlayerGiftFlag()
        {
            return GetBoolValue("NewPlayerGiftFlag");
        }

        public void SetNewPlayerGiftFlag(bool flag = true)
        {
            SetBoolValue("NewPlayerGiftFlag", flag);
        }

        public bool NoAdFlag()
        {
            return GetBoolValue("NoAdFlag");
        }

        public void SetNoAdFlag(bool flag = true)
        {
            SetBoolValue("NoAdFlag", flag);
        }

        public void SetFreeDiamondTime()
        {
            DateTime dateTime = DateTime.Now;
            // Saved as local time in a fixed pattern and read back with DateTime.Parse. A missing
            // value yields DateTime.MinValue.
            string value = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            SetStringValue("FreeDiamondTime", value);
        }

        public DateTime GetFreeDiamondTime()
        {
            string value = GetStringValue("FreeDiamondTime");
            if (value != null) return DateTime.Parse(value);
            return DateTime.MinValue;
        }

        public int GotFreeDiamondTimes()
        {
            return GetIntValue("GotFreeDiamondTimes");
        }

        public void SetGotFreeDiamondTimes(int times)
        {
            SetIntValue("GotFreeDiamondTimes", times);
        }

        public void SetLobbyFlag(bool flag = true)
        {
            SetBoolValue("LobbyBoughtFlag", flag);
        }

        public bool GetLobbyFlag()
        {
            return GetBoolValue("LobbyBoughtFlag");
        }

        public void SetDutyFlag(bool flag = true)
        {
            SetBoolValue("DutyBoughtFlag", flag);
        }

        public bool GetDutyFlag()
        {
            return GetBoolValue("DutyBoughtFlag");
        }

        /// <summary>
        /// The id and the timestamp are saved together. GetEarningData returns null when the id is
        /// 0 or the time is missing.
        /// </summary>
        public void SetEarningData(int earningId)
        {
            DateTime dateTime = DateTime.Now;
            string value = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            SetStringValue("EarningSetTime", value);
            SetIntValue("EarningId", earningId);
        }

        public ObjectPair GetEarningData()
        {
            int id = GetIntValue("EarningId");
            if (id == 0) return null;
            string value = GetStringValue("EarningSetTime");
            if (value == null) return null;
            DateTime dateTime = DateTime.Parse(value);
            return new ObjectPair(id, dateTime);
        }

        /// <summary>
        /// If an earlier ad earning is still running, the new seconds extend what remains, capped
        /// at maxduration. Otherwise the duration is just seconds. Example: set 100 s ago with
        /// duration 300, seconds 600 and max 700 give 300 - 100 + 600 = 800, capped to 700. Had 400
        /// s passed, the duration would be 600.
        /// </summary>
        public void SetAdEarning(int seconds, int maxduration)
        {
            string timeStr = GetStringValue("AdEarningSetTime");
            bool isInEarning = false;
            if (timeStr != null)
            {
                DateTime lastDatetime = DateTime.Parse(timeStr);
                var timespan = DateTime.Now - lastDatetime;
                int duration = GetIntValue("AdEarningDuration");
                if (timespan.TotalSeconds < duration)
                {
                    int dt = duration - (int)timespan.TotalSeconds + seconds;
                    if (dt > maxduration) dt = maxduration;
                    SetIntValue("AdEarningDuration", dt);
                    isInEarning = true;
                }
            }
            // The start time is always reset to now, so the stored duration counts from this
            // moment.
            DateTime dateTime = DateTime.Now;
            string value = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            SetStringValue("AdEarningSetTime", value);
            if (!isInEarning)
            {
                SetIntValue("AdEarningDuration", seconds);
            }
            // Resetting EarningId makes GetEarningData return null until SetEarningData runs
            // again.
            SetIntValue("EarningId", 0);
        }

        public ObjectPair GetAdEarning()
        {
            string value = GetStringValue("AdEarningSetTime");
            if (value == null) return null;
            DateTime dateTime = DateTime.Parse(value);
            int duration = GetIntValue("AdEarningDuration");
            // Returns the remaining duration in seconds paired with the time it was set.
            return new ObjectPair(duration, dateTime);
        }

        public int GetSuperBurgerLevel()
        {
            return GetIntValue("SuperBurgerLevel", 1);
        }

        public void SetSuperBurgerLevel(int level)
        {
            SetIntValue("SuperBurgerLevel", level);
        }

        public int GetVipLevel()
        {
            return GetIntValue("VipCustomerLevel", 1);
        }

        public void SetVipLevel(int level)
        {
            SetIntValue("VipCustomerLevel", level);
        }

        /// <summary>
        /// Stored as "count,yyyy/MM/dd". A count saved on another day reads as 0, which resets
        /// purchases daily.
        /// </summary>
        public int GetBuyCoinsTimes(bool high)
        {
            string value;
            if (high)
            {
                value = GetStringValue("BuyCoinsTimes_High");
            }
            else
            {
                value = GetStringValue("BuyCoinsTimes_Low");
            }
            if (value == null) return 0;
            var strs = value.Split(',');
            string curdate = DateTime.Now.ToString("yyyy/MM/dd");
            if (curdate == strs[1]) return int.Parse(strs[0]);
            return 0;
        }

        public void BuyCoins(bool high)
        {
            int times = GetBuyCoinsTimes(high);
            // Example: a count of 2 left from yesterday reads as 0, so this writes 1 with today's
            // date.
            string value = $"{times + 1},{DateTime.Now.ToString("yyyy/MM/dd")}";
            if (high)
            {
                SetStringValue("BuyCoinsTimes_High", value);
            }
            else
            {
                SetStringValue("BuyCoinsTimes_Low", value);
            }
        }

        public bool CanUnlockByDiamondFlag(int sceneId)
        {
            string key = $"KnowCanUnlockByDiamond_{sceneId}";
            return GetBoolValue(key);
        }

        public void SetCanUnlockByDiamondFlag(int sceneId)
        {
            string key = $"KnowCanUnlockByDiamond_{sceneId}";
            SetBoolValue(key, true);
        }

        public bool CanUnlockByAdFlag(int sceneId)
        {
            string key = $"KnowCanUnlockByAd_{sceneId}";
            return GetBoolValue(key);
        }

        public void SetCanUnlockByAdFlag(int sceneId)
        {
            string key = $"KnowCanUnlockByAd_{sceneId}";
            SetBoolValue(key, true);
        }

        public bool GetReviewFlag()
        {
            return GetBoolValue("GameReviewed");
        }

        public void SetReviewFlag(bool flag = true)
        {
            SetBoolValue("GameReviewed", flag);
        }

        /// <summary>
        /// Stored per pack number as "yyyyMMdd,count", with the date first, unlike the coin
        /// counter.
        /// </summary>
        public void SetBuyDiamondTimes(int number, int count)
        {
            DateTime today = DateTime.Now;
            string key = $"BuyDiamondCount_{number}";
            string value = $"{today.ToString("yyyyMMdd")},{count}";
            SetStringValue(key, value);
        }

        public int GetBuyDiamondTimes(int number)
        {
            string key = $"BuyDiamondCount_{number}";
            string value = GetStringValue(key);
            if (value != null)
            {
                var sa = value.Split(',');
                string today = DateTime.Now.ToString("yyyyMMdd");
                // A count saved on another day reads as 0.
                if (today != sa[0]) return 0;
                return int.Parse(sa[1]);
            }
            return 0;
        }

        public int GetCurrentTaskId(TaskType type)
        {
            // The key embeds the enum member's name, so renaming a TaskType member orphans its
            // saved value. Achievement data below is keyed the same way.
            string key = $"CurrentTaskId_Type_{type}";
            return GetIntValue(key, 0);
        }

        public void SetCurrentTaskId(TaskType type, int taskId)
        {
            string key = $"CurrentTaskId_Type_{type}";
            SetIntValue(key, taskId);
        }

        public int GetVipShownCount()
        {
            return GetIntValue("VipShownCount", 0);
        }

        public void SetVipShownCount(int cnt)
        {
            SetIntValue("VipShownCount", cnt);
        }

        public int GetSuperBurgerShownCnt()
        {
            return GetIntValue("SuperBurgerShownCount", 0);
        }

        public void SetSuperBurgerShownCnt(int cnt)
        {
            SetIntValue("SuperBurgerShownCount", cnt);
        }

        public void SetAchievementData(AchievementType type, string data)
        {
            GameEntry.PersistentData.SetStringValue(type.ToString(), data);
        }
        public string GetAchievementData(AchievementType type)
        {
            return GameEntry.PersistentData.GetStringValue(type.ToString());
        }

        public bool HasBossTime()
        {
            return GetStringValue("BossTime") != null;
        }

        /// <summary>
        /// The boss time is global, while the boss id below is kept per scene.
        /// </summary>
        public DateTime GetPrevBossTime()
        {
            string value = GetStringValue("BossTime");
            if (value == null) return DateTime.MinValue;
            return DateTime.Parse(value);
        }

        public void SetPrevBossTime()
        {
            DateTime dateTime = DateTime.Now;
            string value = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            SetStringValue("BossTime", value);
        }


        public int GetPrevBossId(int sceneId = 0)
        {
            if (sceneId == 0)
                sceneId = GetCurrentLevel();
            string key = $"Scene_{sceneId}_Boss";
            return GetIntValue(key, 0);
        }

        public void SetPrevBossId(int bossId, int sceneId = 0)
        {
            if (sceneId == 0)
                sceneId = GetCurrentLevel();
            string key = $"Scene_{sceneId}_Boss";
            SetIntValue(key, bossId);
        }

        public int GetPropertyCount(PropertyType type)
        {
            // The key uses the enum's numeric value, so renumbering PropertyType members remaps
            // saved counts.
            string key = $"Property_{(int)type}";
            return GetIntValue(key, 0);
        }

        public void SetPropertyCount(PropertyType type, int cnt)
        {
            string key = $"Property_{(int)type}";
            SetIntValue(key, cnt);
        }

        /// <summary>
        /// Drops the key from every cache, from the memory-only list and from PlayerPrefs, so the
        /// next get reloads from scratch.
        /// </summary>
        private void Remove(string key)
        {
            if (m_CachedIntData.ContainsKey(key))
            {
                m_CachedIntData.Remove(key);
            }

            if (m_CachedBoolData.ContainsKey(key))
            {
                m_CachedBoolData.Remove(key);
            }

            if (m_CachedFloatData.ContainsKey(key))
            {
                m_CachedFloatData.Remove(key);
            }

            if (m_CachedStringData.ContainsKey(key))
            {
                m_CachedStringData.Remove(key);
            }

            if (OnlyCachedInMemory(key))
            {
                m_OnlyInMemoryKeys.Remove(key);
            }

            if (PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.DeleteKey(key);
            }
        }

        /// <summary>
        /// Checks PlayerPrefs only. A memory-only value counts as absent unless PlayerPrefs already
        /// held that key.
        /// </summary>
        public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// 数据同步，一般情况下无需手动调用此方法，如遇True/False丢失的问题，可增加此方法的调用，并传入abnormal参数。
        /// </summary>
        /// <param name="abnormal">是否是异常情况下调用此方法，在记录的数据丢失的情况下调用时传入true，正常同步无需改参数。</param>
        public void Synchronize(bool abnormal = false)
        {
            // Rewrites every cached value except memory-only keys, which covers values cached from
            // defaults that were never explicitly set.
            foreach (var v in m_CachedIntData)
            {
                if (OnlyCachedInMemory(v.Key))
                {
                    continue;
                }

                PlayerPrefs.SetInt(v.Key, v.Value);
            }

            foreach (var v in m_CachedBoolData)
            {
                if (OnlyCachedInMemory(v.Key))
                {
                    continue;
                }

                SavePlayerPrefsBool(v.Key, v.Value);
            }

            foreach (var v in m_CachedFloatData)
            {
                if (OnlyCachedInMemory(v.Key))
                {
                    continue;
                }

                PlayerPrefs.SetFloat(v.Key, v.Value);
            }

            foreach (var v in m_CachedStringData)
            {
                if (OnlyCachedInMemory(v.Key))
                {
                    continue;
                }

                PlayerPrefs.SetString(v.Key, v.Value);
            }

            // PlayerPrefs.Save is forced only when abnormal is true. Otherwise the values are
            // persisted whenever Unity next saves PlayerPrefs itself.
            if (abnormal)
            {
                PlayerPrefs.Save();
            }
        }

        public void Clear()
        {
            m_CachedBoolData.Clear();
            m_CachedFloatData.Clear();
            m_CachedIntData.Clear();
            m_CachedStringData.Clear();
            m_OnlyInMemoryKeys.Clear();
            // Deletes every PlayerPrefs key, including keys this component never wrote.
            PlayerPrefs.DeleteAll();
        }
    }
}
