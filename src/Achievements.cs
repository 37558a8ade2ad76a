/*
 * Tracks achievement progress with one Achievement record per AchievementType, each holding an
 * accumulated count and a level equal to the number of tiers already claimed. Start must run once,
 * after data tables and saved data are loaded. It builds the records, backfills counts from an
 * existing save on the first run, and then subscribes to game events whose handlers feed
 * _AddAchievementCount. That method raises a count, fires AchievementSystemEvent notices and saves
 * the record as JSON. Claimable tiers come from comparing the count with the targets in the
 * DRAcheive row, and UpdateAchievement claims them one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using GameFramework;
using GameFramework.Event;

namespace BurgerIdle
{
    public class AchievementInstance
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so every caller goes through this
        /// field.
        /// </summary>
        public static readonly AchievementInstance Instance = new AchievementInstance();

        private readonly string _AchievementLoginSaveKey = "AchievementLogin_Key";

        private readonly Dictionary<AchievementType, Achievement> _Achievements = new Dictionary<AchievementType, Achievement> (41);

        private readonly string _AchievementSaveKey = "Achievement_Key";

        /// <summary>
        ///     成就类型id和成就自定义id的映射
        /// </summary>
        private readonly Dictionary<int, AchievementType[]> _AchievementsKey = new Dictionary<int, AchievementType[]> (3);

        /// <summary>
        /// Indexed by scene Id from DRScene, so slot 0 is an unused None and scene Ids must fall in
        /// 1..8.
        /// </summary>
        public readonly AchievementType[] _SceneFunctionLevelTypes =
        {
            AchievementType.None, AchievementType.TotalPassScene1Count, AchievementType.TotalPassScene2Count,
            AchievementType.TotalPassScene3Count, AchievementType.TotalPassScene4Count, AchievementType.TotalPassScene5Count,
            AchievementType.TotalPassScene6Count, AchievementType.TotalPassScene7Count, AchievementType.TotalPassScene8Count
        };

        /// <summary>
        /// Slot 0 is None, so a super burger number from 1 to 8 maps straight to its type; nothing
        /// in this class indexes it.
        /// </summary>
        public readonly AchievementType[] _SuperBurgerTypes =
        {
            AchievementType.None, AchievementType.MakeSuperBurger1Count, AchievementType.MakeSuperBurger2Count,
            AchievementType.MakeSuperBurger3Count, AchievementType.MakeSuperBurger4Count, AchievementType.MakeSuperBurger5Count,
            AchievementType.MakeSuperBurger6Count, AchievementType.MakeSuperBurger7Count, AchievementType.MakeSuperBurger8Count
        };
        /// <summary>
        /// Indexed by a VIP customer's DRCustomer.AchieveNum, which must be in 1..9; slot 0 is
        /// None.
        /// </summary>
        public readonly AchievementType[] _VipCustomerTypes =
        {
            AchievementType.None, AchievementType.TotalPassVIP1Count, AchievementType.TotalPassVIP2Count, AchievementType.TotalPassVIP3Count,
            AchievementType.TotalPassVIP4Count, AchievementType.TotalPassVIP5Count, AchievementType.TotalPassVIP6Count, AchievementType.TotalPassVIP7Count,
            AchievementType.TotalPassVIP8Count, AchievementType.TotalPassVIP9Count
        };

        /// <summary>
        /// Each array position is the table's AchievementSubType within that AchievementType group,
        /// so index 0 is None and real sub-types start at 1. _GetAchievementTableId and
        /// GetAchievementByTableId both depend on this order, so inserting an entry shifts every
        /// later id.
        /// </summary>
        private AchievementInstance()
        {
            _AchievementsKey.Add (1, new[]
            {
                AchievementType.None, AchievementType.TotalBurgerCount, AchievementType.TotalGoldBurgerCount, AchievementType.Total50LevelBurgerCount,
                AchievementType.MakeSuperBurger1Count, AchievementType.MakeSuperBurger2Count, AchievementType.MakeSuperBurger3Count, AchievementType.MakeSuperBurger4Count,
                AchievementType.MakeSuperBurger5Count, AchievementType.MakeSuperBurger6Count, AchievementType.MakeSuperBurger7Count, AchievementType.MakeSuperBurger8Count
            });
            _AchievementsKey.Add (2, new[]
            {
                AchievementType.None, AchievementType.TotalGetCoinCount, AchievementType.TotalGetDiamondCount, AchievementType.TotalX5AdSpeedUpCount,
                AchievementType.TotalX2AdSpeedUpCount, AchievementType.TotalGetOfflineCount, AchievementType.TotalLoginDayCount, AchievementType.TotalRechargeCount,
                AchievementType.TotalGetFreshCount
            });
            _AchievementsKey.Add (3, new[]
            {
                AchievementType.None, AchievementType.TotalUseSpeedUpCount, AchievementType.TotalPassGuideCount, AchievementType.TotalPassLevelCount,
                AchievementType.TotalUnlockWorkStationCount, AchievementType.TotalPassScene1Count, AchievementType.TotalPassScene2Count, AchievementType.TotalPassScene3Count,
                AchievementType.TotalPassScene4Count, AchievementType.TotalPassScene5Count, AchievementType.TotalPassScene6Count, AchievementType.TotalPassScene7Count,
                AchievementType.TotalPassScene8Count, AchievementType.TotalPassVIP1Count, AchievementType.TotalPassVIP2Count, AchievementType.TotalPassVIP3Count,
                AchievementType.TotalPassVIP4Count, AchievementType.TotalPassVIP5Count, AchievementType.TotalPassVIP6Count, AchievementType.TotalPassVIP7Count,
                AchievementType.TotalPassVIP8Count, AchievementType.TotalPassVIP9Count, AchievementType.TotalGermanFlagClickCount, AchievementType.TotalPassAllAchievementCount
            });
        }

        public void Start()
        {
            // The row count decides which enum values get records: rows 1..N become
            // AchievementType values 1..N through _IntToEnum, so the table and the enum must stay
            // aligned.
            var allDataRows = GameEntry.DataTable.GetDataTable<DRAcheive> ().GetAllDataRows ();
            // A saved entry under the name of TotalGetCoinCount is taken as the sign that
            // achievements were saved before; without it this start is treated as the first run.
            if (!GameEntry.PersistentData.HasKey (AchievementType.TotalGetCoinCount.ToString ()))
            {
                for (var i = 1; i <= allDataRows.Length; i++)
                {
                    _Achievements.Add (_IntToEnum (i), new Achievement (i, "0", 0));
                }

                // The backfill runs after every record exists, because it indexes _Achievements
                // directly. It also runs before the subscriptions below, so no live event adds to
                // these counts while it works.
                _CheckOldPlayerData ();

                // Saves every record, including those the backfill never touched, so each type has
                // saved JSON for later starts.
                foreach (var achievement in _Achievements)
                {
                    _Save (achievement.Key);
                }
            }
            else
            {
                // A type added to the table after the first save has no saved JSON and starts
                // from a fresh record.
                for (var i = 1; i <= allDataRows.Length; i++)
                {
                    var type = _IntToEnum (i);
                    var achievementData = GameEntry.PersistentData.GetAchievementData (type);
                    var achievement = achievementData == null ? new Achievement (i, "0", 0) : Utility.Json.ToObject<Achievement> (achievementData);
                    _Achievements.Add (type, achievement);
                }
            }

            // Subscribing last means no handler runs against an empty dictionary. A second call to
            // Start would throw on the duplicate Add calls above before reaching these lines.
            GameEntry.Event.Subscribe (SceneItemEvent.EventId, _OnSceneItemEvent);
            GameEntry.Event.Subscribe (GiftBoughtEvent.EventId, _OnGiftBoughtEvent);
            GameEntry.Event.Subscribe (AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
            GameEntry.Event.Subscribe (GuideSystemToGameEvent.EventId, _OnGuideSystemToGameEvent);
        }

        /// <summary>
        ///     首次启动时检查旧玩家数据
        /// </summary>
        private void _CheckOldPlayerData()
        {
            // A level of zero or less is read as a player with no progress, and only the starting
            // map and its first workstation are credited.
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel ();
            if (playerLevel <= 0)
            {
                //第一个关卡作为初始地图
                _AddAchievementCount (AchievementType.TotalPassLevelCount, 1);
                _AddAchievementCount (AchievementType.TotalUnlockWorkStationCount, 1);
                return;
            }

            var allDataRows = GameEntry.DataTable.GetDataTable<DRScene> ().GetAllDataRows ();
            foreach (var drScene in allDataRows)
            {
                // Scenes for which this returns true are skipped; every other scene counts as one
                // passed level.
                if (GameEntry.PersistentData.GetLevelLockState (drScene.Id, true))
                {
                    continue;
                }

                _AddAchievementCount (AchievementType.TotalPassLevelCount, 1);

                //在关卡解锁的情况下，顺便检查每个场景的工作站是否解锁
                for (var j = 0; j < 6; j++)
                {
                    // Only workstation indices 0 through 5 are checked, so one scene adds at most
                    // six to TotalUnlockWorkStationCount.
                    if (GameEntry.PersistentData.WorkStationIsUnlock (j, drScene.Id))
                    {
                        _AddAchievementCount (AchievementType.TotalUnlockWorkStationCount, 1);
                    }
                }

                // A scene counts as fully upgraded only when no row exists for the next speed,
                // price and customer level. Finding any next row skips the scene's pass
                // achievement; for example, speed level 10 with a level 11 row present means the
                // scene can still be upgraded.
                var speedLevel = GameEntry.PersistentData.GetSpeedLevel (drScene.Id);
                var speedDr = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade> ()
                    .GetDataRow (p => p.SceneId == drScene.Id && p.Level == speedLevel + 1);
                if (speedDr != null)
                {
                    continue;
                }

                var priceLevel = GameEntry.PersistentData.GetBurgerPriceLevel (drScene.Id);
                var priceDr = GameEntry.DataTable.GetDataTable<DRPriceUpgrade> ()
                    .GetDataRow (p => p.SceneId == drScene.Id && p.Level == priceLevel + 1);
                if (priceDr != null)
                {
                    continue;
                }

                var upgradeLevel = GameEntry.PersistentData.GetCustomerUpgradeLevel (drScene.Id);
                var upgradeDr = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade> ()
                    .GetDataRow (p => p.SceneId == drScene.Id && p.Level == upgradeLevel + 1);
                if (upgradeDr != null)
                {
                    continue;
                }

                // Reached only when all three upgrade tracks sit at their last table row.
                _AddAchievementCount (_SceneFunctionLevelTypes[drScene.Id], 1);
            }

            //汉堡最大等级的玩家
            {
                // Uses the same rule as HandleBurgerMaxLevelAchieve: burgers with IsAdvBurger
                // equal to 1 are excluded, and a level of 50 or more counts.
                var allBurgers = GameEntry.DataTable.GetDataTable<DRBurger> ().GetAllDataRows ();
                var count = 0;
                foreach (var drBurger in allBurgers)
                {
                    if (drBurger.IsAdvBurger == 1)
                    {
                        continue;
                    }

                    var level = GameEntry.PersistentData.GetBurgerLevel (drBurger.Id);
                    if (level >= 50)
                    {
                        count++;
                    }
                }

                if (count > 0)
                {
                    // The whole tally is added in one call, so three maxed burgers add 3 at once.
                    _AddAchievementCount (AchievementType.Total50LevelBurgerCount, count);
                }
            }

            //领取新手包 TotalGetFreshCount
            if (GameEntry.PersistentData.GetNewPlayerGiftFlag ())
            {
                // Credits the starter gift once if the save shows it was claimed;
                // _OnGiftBoughtEvent reads this count so the gift is not added a second time.
                _AddAchievementCount (AchievementType.TotalGetFreshCount, 1);
            }
        }

        /// <summary>
        /// Entry point for every count change. It adds count to the record and fires
        /// RefreshAchievement with the type only for the totals of burgers, gold burgers, coins and
        /// diamonds. It fires NewAchievementLevel, with no Data, whenever any unclaimed tier exists
        /// after the add, not only when a tier is first crossed, and saves last. The type must
        /// already have a record, or the dictionary lookup throws.
        /// </summary>
        public void _AddAchievementCount(AchievementType type, BigInteger count)
        {
            _Achievements[type].AddCount (count);
            if (type == AchievementType.TotalGoldBurgerCount
                || type == AchievementType.TotalBurgerCount
                || type == AchievementType.TotalGetCoinCount
                || type == AchievementType.TotalGetDiamondCount)
            {
                var refreshEvent = ReferencePool.Acquire<AchievementSystemEvent> ();
                refreshEvent.Type = AchievementEventType.RefreshAchievement;
                refreshEvent.Data = type;
                GameEntry.Event.Fire (this, refreshEvent);
            }

            if (GetAchievementHasNewLevel (type))
            {
                var newLevelEvent = ReferencePool.Acquire<AchievementSystemEvent> ();
                newLevelEvent.Type = AchievementEventType.NewAchievementLevel;
                GameEntry.Event.Fire (this, newLevelEvent);
            }

            _Save (type);
        }

        /// <summary>
        /// Works out how many tiers the current count has reached, without regard to what has been
        /// claimed.
        /// </summary>
        private int _CheckAchievementLevel(AchievementType type)
        {
            var achievement = _Achievements[type];
            // The row id comes from _GetAchievementTableId, so a type outside _AchievementsKey
            // asks for row 0.
            var achievementDr = GameEntry.DataTable.GetDataTable<DRAcheive> ().GetDataRow (_GetAchievementTableId (type));
            // Target type 1 means graded tiers: the level is how many entries of
            // AchievementTargets the count meets. For example, targets 10, 100 and 1000 with a
            // count of 150 give level 2.
            if (achievementDr.AchievementTargetType == 1)
            {
                var level = 0;
                for (var i = 0; i < achievementDr.AchievementTargets.Length; i++)
                {
                    var target = achievementDr.AchievementTargets[i];
                    if (achievement.Count () >= target)
                    {
                        level++;
                    }
                }

                return level;
            }

            // Other target types are single-tier achievements whose thresholds are fixed here
            // rather than in the table; any type not listed returns 0 and can never be claimed.
            switch (type)
            {
                case AchievementType.TotalPassGuideCount:
                    // Finishing the guide needs one increment per name in GuideStepEnum, so adding
                    // a guide step raises the threshold.
                    var names = System.Enum.GetNames (typeof (GuideStepEnum));
                    if (achievement.Count () >= names.Length)
                    {
                        return 1;
                    }

                    break;
                case AchievementType.TotalGermanFlagClickCount:
                    // Five flag clicks complete this achievement.
                    if (achievement.Count () >= 5)
                    {
                        return 1;
                    }

                    break;
                case AchievementType.TotalPassScene1Count:
                case AchievementType.TotalPassScene2Count:
                case AchievementType.TotalPassScene3Count:
                case AchievementType.TotalPassScene4Count:
                case AchievementType.TotalPassScene5Count:
                case AchievementType.TotalPassScene6Count:
                case AchievementType.TotalPassScene7Count:
                case AchievementType.TotalPassScene8Count:
                    if (achievement.Count () >= 1)
                    {
                        return 1;
                    }

                    break;
                case AchievementType.TotalGetFreshCount:
                    if (achievement.Count () >= 1)
                    {
                        return 1;
                    }

                    break;
                case AchievementType.TotalPassAllAchievementCount:
                    if (achievement.Count () >= 1)
                    {
                        return 1;
                    }

                    break;
            }

            return 0;
        }

        /// <summary>
        /// A tier is claimable when the reached tier is above the stored level. For example,
        /// reached 2 and claimed 1 gives true.
        /// </summary>
        public bool GetAchievementHasNewLevel(AchievementType type)
        {
            var currentLevel = _CheckAchievementLevel (type);
            var achievement = _Achievements[type];
            return currentLevel > achievement.level;
        }

        /// <summary>
        /// Claims exactly one tier per call, so a player two tiers ahead needs two calls. When no
        /// tier is pending, it returns false and changes nothing.
        /// </summary>
        public bool UpdateAchievement(AchievementType type)
        {
            if (!GetAchievementHasNewLevel (type))
            {
                return false;
            }

            // The level is raised and saved before the refresh fires, so listeners read the new
            // level.
            _Achievements[type].level++;
            _Save (type);

            var refreshEvent = ReferencePool.Acquire<AchievementSystemEvent> ();
            refreshEvent.Type = AchievementEventType.RefreshAchievement;
            refreshEvent.Data = type;
            GameEntry.Event.Fire (this, refreshEvent);

            //检测所有成就是否已经完成
            if (_CheckAllAchievementFinish ())
            {
                // After each claim, all enabled rows are checked. When every row has all its tiers
                // claimed, the overall achievement's count rises by 1 through the usual path,
                // which can make that achievement claimable in turn.
                _AddAchievementCount (AchievementType.TotalPassAllAchievementCount, 1);
            }

            return true;
        }

        public bool HasNewAchievementReward()
        {
            // Returns true at the first enabled table row whose type has an unclaimed tier;
            // disabled rows never raise a reward notice.
            var allAchieve = GameEntry.DataTable.GetDataTable<DRAcheive> ().GetAllDataRows ();
            foreach (var drAcheive in allAchieve)
            {
                if (!drAcheive.isEnable)
                {
                    continue;
                }

                var type = GetAchievementByTableId (drAcheive.AchievementType, drAcheive.AchievementSubType);
                if (GetAchievementHasNewLevel (type))
                {
                    return true;
                }
            }

            return false;
        }

        public Achievement GetAchievement(AchievementType type)
        {
            return _Achievements[type];
        }

        public AchievementType GetAchievementByTableId(int type, int subType)
        {
            // Maps a row's AchievementType group and AchievementSubType to the enum. An unknown
            // group throws KeyNotFoundException, a sub-type beyond the array throws
            // IndexOutOfRangeException, and sub-type 0 gives None.
            return _AchievementsKey[type][subType];
        }

        public bool CheckAchievementTypeHasLevelUp(int firstType)
        {
            // Same scan as HasNewAchievementReward, limited to the enabled rows of one group.
            var allDataRows = GameEntry.DataTable.GetDataTable<DRAcheive> ().GetAllDataRows ().ToList ();
            var dataRows = allDataRows.FindAll (line => line.AchievementType == firstType && line.isEnable);
            foreach (var drAchieve in dataRows)
            {
                var type = GetAchievementByTableId (drAchieve.AchievementType, drAchieve.AchievementSubType);
                if (GetAchievementHasNewLevel (type))
                {
                    return true;
                }
            }

            return false;
        }

        private bool _CheckAllAchievementFinish()
        {
            var allAchievements = GameEntry.DataTable.GetDataTable<DRAcheive>().GetAllDataRows();
            // Everything counts as finished when each enabled row's type has claimed as many tiers
            // as the row lists targets; a single row short of that returns false.
            if (allAchievements.Any(t => t.isEnable && GetAchievementByTableId(t.AchievementType, t.AchievementSubType) 
                     is var type && _Achievements[type].level < t.AchievementTargets.Length))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the DRAcheive row id by writing the group number followed by the two-digit index.
        /// For example, TotalGoldBurgerCount sits at index 2 of group 1, giving "102" and so 102,
        /// and TotalPassVIP9Count at index 21 of group 3 gives 321. Groups are searched in the
        /// order 1, 2, 3, and 0 is returned when none contains the type.
        /// </summary>
        private int _GetAchievementTableId(AchievementType type)
        {
            if (_AchievementsKey[1].Contains (type))
            {
                return int.Parse ($"{1}{System.Array.IndexOf<AchievementType> (_AchievementsKey[1], type):00}");
            }

            if (_AchievementsKey[2].Contains (type))
            {
                return int.Parse ($"{2}{System.Array.IndexOf<AchievementType> (_AchievementsKey[2], type):00}");
            }

            if (_AchievementsKey[3].Contains (type))
            {
                return int.Parse ($"{3}{System.Array.IndexOf<AchievementType> (_AchievementsKey[3], type):00}");
            }

            return 0;
        }

        private void _Save(AchievementType type)
        {
            // Overwrites the stored JSON for one type with its current record; each change calls
            // this, so progress survives a restart.
            GameEntry.PersistentData.SetAchievementData (type, Utility.Json.ToJson (this._Achievements[type]));
        }

        private AchievementType _IntToEnum(int value)
        {
            // Enum.Parse on a numeric string returns the enum value with that underlying number,
            // even one with no declared name, so row 5 becomes (AchievementType)5.
            return (AchievementType) System.Enum.Parse (typeof (AchievementType), value.ToString ());
        }

        #region EventSystem

        private void _OnSceneItemEvent(object sender, GameEventArgs e)
        {
            var arg = e as SceneItemEvent;
            // Any of the three paid unlock kinds opens a new level and credits one level and one
            // workstation; other event kinds are ignored.
            switch (arg.EventType)
            {
                case SceneItemEvent.SceneItemEventType.UnlockByCoins:
                case SceneItemEvent.SceneItemEventType.UnlockByDiamond:
                case SceneItemEvent.SceneItemEventType.UnlockByAd:
                    _AddAchievementCount (AchievementType.TotalPassLevelCount, 1);
                    _AddAchievementCount (AchievementType.TotalUnlockWorkStationCount, 1);
                    break;
            }
        }

        /// <summary>
        ///     处理汉堡最大升级数成就
        /// </summary>
        public void HandleBurgerMaxLevelAchieve()
        {
            var burgers = GameEntry.DataTable.GetDataTable<DRBurger> ().GetAllDataRows ();
            var count = 0;
            foreach (var drBurger in burgers)
            {
                if (drBurger.IsAdvBurger == 1)
                {
                    continue;
                }

                var level = GameEntry.PersistentData.GetBurgerLevel (drBurger.Id);
                if (level >= 50)
                {
                    count++;
                }
            }

            //补齐数量即可，结果赋予成就
            var achieveCount = _Achievements[AchievementType.Total50LevelBurgerCount].Count ();
            // Only the shortfall is added, so repeated calls never count twice and the counter
            // never goes down. For example, 3 burgers at level 50 with a stored count of 2 add 1,
            // while a stored count of 3 adds nothing.
            var missing = count - achieveCount;
            if (missing > 0)
            {
                _AddAchievementCount (AchievementType.Total50LevelBurgerCount, missing);
            }
        }

        private void _OnGuideSystemToGameEvent(object sender, GameEventArgs e)
        {
            // Each guide completion adds 1 whatever its Type.
            _AddAchievementCount (AchievementType.TotalPassGuideCount, 1);
        }

        private void _OnAchievementSystemEvent(object sender, GameEventArgs e)
        {
            var arg = e as AchievementSystemEvent;
            // This class also fires AchievementSystemEvent. RefreshAchievement and
            // NewAchievementLevel match no case here, so its own notices are not counted again.
            switch (arg.Type)
            {
                case AchievementEventType.OpenWorkStation:
                    _AddAchievementCount (AchievementType.TotalUnlockWorkStationCount, 1);
                    break;
                case AchievementEventType.CustomerLeave:
                    // Data must be a Customer for this case. Only VIP customers count, each into
                    // the type picked by AchieveNum.
                    var customer = (Customer) arg.Data;
                    if (customer.IsVip)
                    {
                        _AddAchievementCount (_VipCustomerTypes[customer.DRCustomer.AchieveNum], 1);
                    }

                    break;
                case AchievementEventType.ClickFlag:
                    _AddAchievementCount (AchievementType.TotalGermanFlagClickCount, 1);
                    break;
                case AchievementEventType.EarningAdded:
                    // Data pairs a speed-up multiplier with an amount, and multipliers other than
                    // 2 and 5 are dropped. For example, (5, 3) adds 3 to TotalX5AdSpeedUpCount.
                    var pair = (Pair<int, int>) arg.Data;
                    if (pair.First == 2)
                    {
                        _AddAchievementCount (AchievementType.TotalX2AdSpeedUpCount, pair.Second);
                    }
                    else if (pair.First == 5)
                    {
                        _AddAchievementCount (AchievementType.TotalX5AdSpeedUpCount, pair.Second);
                    }

                    break;
                case AchievementEventType.GetCoin:
                    // Data is read with as, so it must hold a BigInteger; these two totals also
                    // fire RefreshAchievement on every add.
                    var coin = arg.Data as BigInteger;
                    _AddAchievementCount (AchievementType.TotalGetCoinCount, coin);
                    break;
                case AchievementEventType.GetDiamond:
                    var diamond = arg.Data as BigInteger;
                    _AddAchievementCount (AchievementType.TotalGetDiamondCount, diamond);
                    break;
            }
        }

        private void _OnGiftBoughtEvent(object sender, GameEventArgs e)
        {
            //上面方法初始化的时候需要判定玩家是否领取过新手包，此时事件未注册
            //因此需要检测是否已经领过了
            if (_Achievements[AchievementType.TotalGetFreshCount].Count () == 1)
            {
                return;
            }

            _AddAchievementCount (AchievementType.TotalGetFreshCount, 1);
        }

        #endregion
    }

    /// <summary>
    /// Event arguments used by senders that report progress and by this class's refresh and
    /// new-level notices; Type selects the meaning and Data carries a payload for some types.
    /// </summary>
    public class AchievementSystemEvent : GameEventArgs
    {
        /// <summary>
        /// The id is the type's hash code, computed once when the class is first used.
        /// </summary>
        public static readonly int EventId = typeof (AchievementSystemEvent).GetHashCode ();

        public object Data;

        public AchievementEventType Type;

        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>
        /// Clear resets neither field. Every sender shown sets Type after acquiring an instance,
        /// but only some set Data.
        /// </summary>
        public override void Clear()
        {
        }
    }
}
