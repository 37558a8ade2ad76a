/*
 * Static game-wide state and helpers. It holds a clamped customer counter and per-challenge
 * counters that StartChallenge resets. It also creates the SDK manager object lazily and uses it
 * for analytics. Other helpers decide whether the offline-earnings form or the new-player gift
 * appears, count earned stars, find the current task and hit-test the UI. CheckOfflineReward links
 * to BurgerUtility's offline payout: it opens the earnings form when the payout is positive and
 * otherwise fires a gift event.
 */
using System.Collections.Generic;
using System.Linq;
using GameFramework;
using GameFramework.Event;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
namespace BurgerIdle
{
    public static class Global
    {
        /// <summary>
        /// 广告展示次数，超过次数后BURGER变为巨无霸汉堡
        /// </summary>
        public static int AdvBurgerWanted()
        {
            // Super-burger levels of 1 or below use a global parameter, defaulting to 3; higher
            // levels read the quantity from that level's row.
            var superLevel = GameEntry.PersistentData.GetSuperBurgerLevel();
            if (superLevel > 1)
            {
                var data = GameEntry.DataTable.GetDataTable<DRSuperBurgerLevel>().GetDataRow(superLevel);
                return data.Quantity;
            }
            else
            {
                var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_Burger");
                int max = 3;
                if (dr != null)
                {
                    max = int.Parse(dr.Value);
                }
                return max;
            }
        }

        /// <summary>
        /// Can be decremented from several places; reads and decrements both clamp it so it never
        /// reports below 0.
        /// </summary>
        private static int customerCnt;

        /// <summary>
        /// 全局的顾客数量
        /// </summary>
        public static int GetCustomerCount()
        {
            return customerCnt < 0 ? 0 : customerCnt;
        }
        public static void IncreaseCustomerCount()
        {
            customerCnt++;
        }
        public static void DecreaseCustomerCount()
        {
            customerCnt--;
            if (customerCnt < 0)
            {
                customerCnt = 0;
            }
        }

        private static GameObject _SDKManager;
        public static GameObject SDKManager
        {
            get
            {
                // Unity treats a destroyed GameObject as null, so a destroyed manager is rebuilt
                // and initialized again here on the next access.
                if (_SDKManager == null)
                {
                    _SDKManager = new GameObject();
                    _SDKManager.AddComponent<NORTETECManager>();
                    _SDKManager.GetComponent<NORTETECManager>().Init();

                    // Set only when the manager is created through this getter; assigning through
                    // the setter leaves it unchanged.
                    SDKOfflineNotified = true;
                    _SDKManager.name = "SDKManager";
                }
                return _SDKManager;
            }
            set
            {
                _SDKManager = value; 
            }
        }

        public static bool SDKOfflineNotified
        {
            get;
            private set;
        }

        public static bool OfflineFormShown
        {
            get;
            set;
        }
        /// <summary>
        /// 实际显示广告的时刻
        /// </summary>
        public static DateTime IntAdShowTime
        {
            get;
            set;
        }

        public static LoadingForm LoadingForm;

        public static bool InChallenge
        {
            get;
            set;
        }

        public static bool BurgerFormOpened
        {
            get;
            set;
        }

        /// <summary>
        /// 本局顾客总数
        /// </summary>
        public static int ChallengeCommonUserCnt
        {
            get;
            set;
        }
        /// <summary>
        /// 已接待的顾客数
        /// </summary>
        public static int TaskCommonUserRealCnt
        {
            get;
            set;
        }

        /// <summary>
        /// 已完成的热情顾客的任务
        /// </summary>
        public static Dictionary<Person,int> TaskProductCnt
        {
            get;
            set;
        }

        /// <summary>
        /// 挑战成功
        /// </summary>
        public static bool ChallengeSuc
        {
            get;
            set;
        }

        public static void StartChallenge()
        {
            ChallengeCommonUserCnt = 0;
            TaskCommonUserRealCnt = 0;
            ChallengeSuc = false;
            // The capacity of 5 is only an initial size, and the dictionary grows as more people
            // are added.
            TaskProductCnt = new Dictionary<Person,int>(5);//这里只是作为一个步长
        }



        /// <summary>
        /// 是否需要发送游戏开始事件
        /// </summary>
        public static bool GameStartEventSent = false;



        /// <summary>
        /// 游戏时长是否已经发送过
        /// </summary>
        public static bool PlayDaySent
        {
            get;set;
        }

        public static int RewardCDTimes { get;  set; }

        public static Dictionary<int, int> LevelPrevScore = new Dictionary<int, int>();

        /// <summary>
        /// 发送游戏时长统计统计
        /// </summary>
        public static void SendPlayTimeEvent()
        {
            var sdkManager = SDKManager.GetComponent<NORTETECManager>();
            if (sdkManager!=null)
            {
                // The coin count goes out as a string before the play-time event is sent.
                sdkManager.PlayTimeObj.coin = GameEntry.PersistentData.GetCoinCount().ToString();
                sdkManager.SendEvent(SDKStatisticsEventType.PlayTime);
            }
        }

        /// <summary>
        /// 显示新手大礼包
        /// </summary>
        /// <returns></returns>
        public static bool WillShowNewGiftForm()
        {
            if (GameEntry.PersistentData.GetNewPlayerGiftFlag())
            {
                return false;
            }

            var dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "FreshGift_Show_Level");
            // Both parameters are read and parsed before the level check runs.
            int level = int.Parse(dr.Value);

            dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "FreshGift_Show_Ratio");
            float ratio = float.Parse(dr.Value, CultureInfo.InvariantCulture);
            // The player must be strictly above the configured level; the gift then shows with
            // probability equal to the ratio, for example 0.3 gives about 30%.
            if (GameEntry.PersistentData.GetPlayerLevel() > level)
            {
                var value = UnityEngine.Random.Range(0f, 1f);
                if (value <= ratio)
                {
                    return true;
                }
            }
            return false;
        }

        public static void CheckOfflineReward(int interval)
        {
            // The flag is set only when the earnings form opens, so while the payout stays 0, each
            // call fires the gift event again.
            if (!OfflineFormShown)
            {
                var count = BurgerUtility.GetOfflineRewardCoinCount(interval);
                if (count > 0)
                {
                    GameEntry.UI.OpenUIForm(UIFormId.OfflineEarning, count);
                    OfflineFormShown = true;
                }
                else
                {
                    // The event is taken from the framework's reference pool rather than newly
                    // allocated.
                    var fe = ReferencePool.Acquire<CommonEvent>();
                    fe.EventType = CommonEventType.ShowFreshGift;
                    GameEntry.Event.Fire(null, fe);
                }
            }
        }

        /// <summary>
        /// 计算已经获取的星星总数
        /// </summary>
        /// <param name="sceneId"></param>
        /// <returns></returns>
        public static int StarCount(int sceneId)
        {
            var drBurgers = GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == sceneId&&p.IsAdvBurger == 0);
            int cnt = 0;
            int tableIndex = 0;
            foreach (var br in drBurgers)
            {
                // Burgers are matched to workstations by their order in the table, so the first
                // locked station ends the count.
                if (!GameEntry.PersistentData.WorkStationIsUnlock(tableIndex,sceneId))
                {
                    break;//当前以及之后的桌面都未解锁
                }

                var inner = br.GetInnerMaterials();
                var curLevel = GameEntry.PersistentData.GetBurgerLevel(br.Id);
                // Scans from the last material backwards to find the highest one unlocked at the
                // current level; with material levels [1,3,5] and burger level 4 it stops at index
                // 1 and adds 2 stars. If none qualify, the burger adds nothing.
                for (int i = inner.Count - 1; i >= 0; i--)
                {
                    if (inner[i].Level <= curLevel)
                    {
                        cnt += i + 1;
                        break;
                    }
                }

                tableIndex++;
            }

            return cnt;
        }

        public static bool RestartFlag
        {
            get; private set;
        }

        public static void RestartGame()
        {
            RestartFlag = true;
        }
        public static void Restarted()
        {
            RestartFlag = false;
        }

        public static DRTask GetCurrentTask(TaskType type)
        {
            var currentTaskId = GameEntry.PersistentData.GetCurrentTaskId(type);
            //未领取最后的任务
            if (currentTaskId==-1)
            {
                return null;
            }

            var level = GameEntry.PersistentData.GetPlayerLevel();

            //还没开始过，取第一个任务，
            if (currentTaskId == 0)
            {
                // An id of 0 means no task of this type has started, so the lowest-id task of the
                // type is taken.
                var firstTask =
                    GameEntry.DataTable.GetDataTable<DRTask>().GetDataRows(p => p.TaskType == type).OrderBy(p => p.Id)
                        .FirstOrDefault();

                if (firstTask.ConditionType ==TaskConditionType.Level)
                {
                    //根据等级任务是否可接
                    if (level >= firstTask.ConditionValue)
                    {
                        return firstTask;
                    }
                    else
                        return null;
                }
                else
                    return firstTask;
            }
            else
            {
                var task = GameEntry.DataTable.GetDataTable<DRTask>().GetDataRow(currentTaskId);
                // A level-gated task is returned only once the player level reaches its condition
                // value; other condition types are returned as they are.
                if (task.ConditionType == TaskConditionType.Level)
                {
                    //根据等级任务是否可接
                    if (level >= task.ConditionValue)
                    {
                        return task;
                    }
                    else
                        return null;
                }
                else
                    return task;
            }
        }

        public static bool IsPointerOverUIObject(Vector2 screenPosition)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(screenPosition.x, screenPosition.y);
            List<RaycastResult> results = new List<RaycastResult>();
            // Raycasts through every raycaster the current EventSystem has, so any hit counts as
            // the pointer being over an object.
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }

        /// <summary>
        /// 指定点相交的物体
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static GameObject ClickObject(Vector2 position)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(position.x, position.y);
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            if (results.Count > 0)
            {
                // The EventSystem sorts raycast results, so the first entry is the front-most hit.
                return results[0].gameObject;
            }
            else
                return null;
        }
    }
}
