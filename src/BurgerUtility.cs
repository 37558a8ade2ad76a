/*
 * Static helpers that turn saved progress and data-table rows into gameplay numbers: customer
 * positions, offline earnings, burger price and golden-burger chance, conveyor speed and spacing,
 * customer frequency and capacity, and coin payouts. Most getters work the same way. They read an
 * upgrade level from persistent data; at level 0 they use a named parameter row, and above 0 they
 * look up an upgrade row for the current scene and level. A hard-coded value is kept when a row is
 * missing. Coin payouts outside challenge mode are scaled by the shared CoinTimes, LobbyFactor and
 * AdEarning multipliers.
 */
using System;
using System.Globalization;
using UnityEngine;
using System.Numerics;

namespace BurgerIdle
{
    public static class BurgerUtility
    {
        //角色的站位
        public static float CustomerIndexToPos(int index)
        {
            // Indexes 0 to 6 are ordered left to right and symmetric around 0; -1 and 7 lie
            // further out on either side, and any other index maps to 0.
            switch (index)
        {
            case -1:
                return -7;
            case 0:
                return -3.75f;
            case 1:
                return -2.55f;
            case 2:
                return -1.35f;
            case 3:
                return 0f;
            case 4:
                return 1.35f;
            case 5:
                return 2.55f;
            case 6:
                return 3.75f;
            case 7:
                return 7f;
            default:
                return 0f;
        }
        }

        /// <summary>
        /// Not set by the static constructor, so it starts at 0, and lobby-mode coin payouts that
        /// multiply by it stay 0 until it is assigned.
        /// </summary>
        public static int CoinTimes
        {
            get;
            set;
        }
        static BurgerUtility()
        {
            // LobbyFactor and AdEarning start at 1 so they leave payouts unchanged until something
            // sets them.
            LobbyFactor = 1;
            AdEarning = 1;
        }
        /// <summary>
        /// 离线大厅翻倍系数
        /// </summary>
        public static int LobbyFactor
        {
            get;
            set;
        }

        /// <summary>
        /// 1倍广告系数
        /// </summary>
        public static int AdEarning
        {
            get; set;
        }

        //离线收益
        public static BigInteger GetOfflineRewardCoinCount(int interval)
        {
            // Stays 1 unless the saved earning boost was still running when the player went
            // offline.
            int extraFactor = 1;
            var timeF = GameEntry.PersistentData.GetEarningData();
            if (timeF!=null)
            {
                var earnTime = (DateTime) (timeF.Second);
                int level = (int) (timeF.First);
                var dr = GameEntry.DataTable.GetDataTable<DREarning>().GetDataRow(level);
                // Subtracting the offline interval from now gives the moment the player left; the
                // boost multiplier applies if that moment is earlier than the boost start plus its
                // duration in minutes.
                var nowTime = DateTime.Now.AddSeconds(-interval);

                if (nowTime<earnTime.AddMinutes(dr.Time))
                {
                    extraFactor = dr.Multiple;
                }
            }
            // An absence of 60 seconds or less earns nothing and sends no statistics event.
            if (interval > 60)
            {
                var sdkMgr = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkMgr.OfflineReward.level = GameEntry.PersistentData.GetPlayerLevel();
                // The analytics event reports the raw interval, before it is capped below.
                sdkMgr.OfflineReward.time = interval;
                sdkMgr.SendEvent(SDKStatisticsEventType.OfflineReward);


                int maxsecond = 3600;//离线时间上限
                var offlineParam = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Offline_Reward");
                if (offlineParam != null)
                {
                    // The parameter is in minutes; for example a value of 120 gives a cap of 7200
                    // seconds.
                    maxsecond = int.Parse(offlineParam.Value) * 60;
                }
                if (interval >= maxsecond)
                {
                    interval = maxsecond;
                    // The offline achievement counts only absences that reach the cap.
                    AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalGetOfflineCount, 1);
                }


                var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
                if (playerLevel < 1)
                    return 0;

                var dr2 = GameEntry.DataTable.GetDataTable<DRPlayerLevel>().GetDataRow(p => p.Id == playerLevel);

                //受经理加成影响的
                var nightFactor = 1;
                if (GameEntry.PersistentData.GetDutyFlag())
                {
                     var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Shop_Manager_Night_Multiple");
                     nightFactor = dr != null ? int.Parse(dr.Value) : 1 ;
                }

                // The player-level reward is the payout for a full capped absence, scaled by the
                // fraction of it that passed. Integer division truncates the result; for example
                // 1800 s of a 3600 s cap with reward 1000, night factor 2 and no boost gives
                // 1800*1000*2*1/3600 = 1000.
                return interval * dr2.OfflineReward * nightFactor * extraFactor / maxsecond;
            }
            else
                return 0;
        }

        //食物单价
        public static float BurgerPriceFactor()
        {
            var level = GameEntry.PersistentData.GetBurgerPriceLevel(0);
            // Level 0 means no price upgrade bought yet, so a global default is used instead of a
            // per-scene upgrade row.
            if (level == 0)
            {
                //要使用初始食物单价
                var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Defalut_Price_Multiple");
                if (dr != null)
                {
                    // InvariantCulture keeps '.' as the decimal separator whatever locale the
                    // device uses.
                    return float.Parse(dr.Value, CultureInfo.InvariantCulture);
                }
                else
                    return 1.0f;
            }
            else
            {
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                var dr = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>().GetDataRow(p => (p.Level == level) && (p.SceneId == sceneId));
                if (dr != null)
                    return dr.PriceFactor;
            }
            // Reached when no upgrade row matches this level and scene.
            return 1.0f;
        }


        //金汉堡率
        public static  float GoldenBurgerRatio()
        {
            // Follows the same level-0 default and scene lookup as BurgerPriceFactor, with a
            // fallback of 0.1.
            var level = GameEntry.PersistentData.GetBurgerPriceLevel(0);
            if (level == 0)
            {
                //要使用初始食物单价
                var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Defalut_Price_GoldenRatio");
                if (dr != null)
                {
                    return float.Parse(dr.Value, CultureInfo.InvariantCulture);
                }
                else
                    return 0.1f;
            }
            else
            {
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                var dr = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>().GetDataRow(p => (p.Level == level) && (p.SceneId == sceneId));
                if (dr != null)
                    return dr.GoldenBurger;
            }

            return 0.1f;
        }

        //传送带速度
        public static float BurgerConveyorSpeed()
        {
            // The result is base speed times upgrade factor; for example base 2 with factor 1.5
            // gives 3.
            var speed = 2.0f;
            var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Conveyer_Speed");
            if (dr != null)
            {
                speed = float.Parse(dr.Value, CultureInfo.InvariantCulture);
            }

            var level = GameEntry.PersistentData.GetSpeedLevel(0);

            var speedFactor = 1.0f;
            if (level == 0)
            {
                dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Defalut_Speed_Conveyer");
                if (dr != null)
                {
                    speedFactor = float.Parse(dr.Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                var dr2 = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>().GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                if (dr2 != null)
                {
                    speedFactor = dr2.ConveyorSpeedFactor;
                }
            }
            return speed * speedFactor;
        }

        //传送带间距
        public static float BurgerGap()
        {
            // Shares the speed upgrade level with BurgerConveyorSpeed. With no rows found it
            // returns 25 * 10 = 250.
            var spacing = 25.0f;
            var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Conveyer_Spacing");
            if (dr != null)
            {
                spacing = float.Parse(dr.Value, CultureInfo.InvariantCulture);
            }

            var level = GameEntry.PersistentData.GetSpeedLevel(0);

            var spacingFactor = 10.0f;
            if (level == 0)
            {
                dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Defalut_Speed_Spacing");
                if (dr != null)
                {
                    spacingFactor = float.Parse(dr.Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                var dr2 = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>().GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                if (dr2 != null)
                {
                    spacingFactor = dr2.BurgerSpaceFactor;
                }
            }


            return spacing* spacingFactor;
        }


        /// <summary>
        /// 顾客出现频率
        /// </summary>
        /// <returns></returns>
        public static float CustomerRatio()
        {
            var Ratio = 5f;
            var level = GameEntry.PersistentData.GetCustomerUpgradeLevel(0);
            if (level == 0)
            {
                var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Defalut_Customer_Frequency");
                // Unlike the other defaults, this row is parsed without a null check.
                Ratio = float.Parse(dr.Value, CultureInfo.InvariantCulture);
            }
            else
            {
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                var dr2 = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>().GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                if (dr2 != null)
                {
                    Ratio = dr2.IdleCustomerFactor;
                }
            }
            return Ratio;
        }

        /// <summary>
        /// 当前最大顾客数量
        /// </summary>
        /// <returns></returns>
        public static int MaxCustomerNumber()
        {
            var Number = 3;
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            var level = GameEntry.PersistentData.GetCustomerUpgradeLevel(0);
            // The default branch depends on player level, not on the customer upgrade level; the
            // upgrade row lookup in the other branch does use the upgrade level.
            if (playerLevel == 0)
            {
                var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Defalut_Customer_Number");
                if (dr != null)
                {
                    Number = int.Parse(dr.Value);
                }
            }
            else
            {
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();

                var dr2 = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>().GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                if (dr2 != null)
                {
                    Number = dr2.CustomerSpace;
                }
            }
            return Number;
        }

        /// <summary>
        /// 当前的操作速度
        /// </summary>
        /// <returns></returns>
        public static float OperationSpeedUp()
        {
            var Speedx = 2f;
            var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Operation_SpeedUp");
            if (dr != null)
            {
                Speedx = float.Parse(dr.Value, CultureInfo.InvariantCulture);
            }
            return Speedx;
        }

        /// <summary>
        /// 普通汉堡价格
        /// </summary>
        /// <param name="burger"></param>
        /// <param name="isGolden"></param>
        /// <returns></returns>
        public static System.Numerics.BigInteger BurgerCoin(DRBurger burger, bool isGolden)
        {
            if (isGolden)
            {
                // The golden multiplier is scaled to thousandths so that fractional values survive
                // integer math; for example 2.5 becomes 2500.
                decimal golden = 2;
                var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "GoldenBurger");
                if (dr != null)
                {
                    golden = decimal.Parse(dr.Value, CultureInfo.InvariantCulture);
                }

                
                if (Global.InChallenge)
                {
                    // Multiplication happens before division, so price 40 with golden 2.5 gives
                    // 40*2500/1000 = 100. Challenge payouts skip the lobby multipliers.
                    return burger.BurgerPrice() * (int) (golden*1000)/1000;
                }
                else
                {
                    // In lobby mode the coin, lobby and ad multipliers are added on top; price 40,
                    // golden 2.5 and all multipliers 1 still give 100.
                    return (new BigInteger((int)(golden * 1000))) *
                        burger.BurgerPrice()*CoinTimes* LobbyFactor* AdEarning/1000;
                }
            }
            else
            {
                if (Global.InChallenge)
                {
                    return burger.BurgerPrice();
                }
                else
                {
                    return burger.BurgerPrice() * CoinTimes* LobbyFactor*AdEarning;
                }
            }
        }

        /// <summary>
        /// 巨无霸汉堡价格
        /// </summary>
        /// <returns></returns>
        public static System.Numerics.BigInteger AdvBurgerCoin()
        {
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            var dr = GameEntry.DataTable.GetDataTable<DRPlayerLevel>().GetDataRow(p => p.Id == playerLevel);
            if (dr != null)
            {
                if (Global.InChallenge)
                {
                    return dr.SuperBurger;
                }
                else
                {
                    // Multiplying LobbyFactor by 1000 and dividing by 1000 at the end cancels out
                    // with integer values; for example SuperBurger 500, CoinTimes 2 and factors 1
                    // give 500*2*1000*1/1000 = 1000.
                    return dr.SuperBurger * CoinTimes*(LobbyFactor*1000)*AdEarning/1000;
                }
            }

            // A missing player-level row yields no coins.
            return 0;
        }
    }
}
