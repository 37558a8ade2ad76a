/*
 * Bridges the game to the Android activity through AndroidJavaObject calls for analytics events,
 * ads, purchases, push text and score submission, and receives results through public
 * string-argument handler methods. Init fills each analytics payload property and, unless
 * Global.SDKOfflineNotified is set, tells the Java side the manager exists and sends the push
 * text. Game code sets fields on a payload object, then SendEvent maps the event type to a name
 * and a JSON string and forwards both. Video results go to the IAdSource saved by ShowRewardVideo,
 * and purchase results become ProductBoughtArgs or ProductRestoreArgs fired on GameEntry.Event.
 */
using UnityEngine;
using System.Collections;
using System;
using GameFramework;
using GameFramework.Event;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;

namespace BurgerIdle
{
    public class NORTETECManager : MonoBehaviour
    {
        /// <summary>
        /// The "__Internal" entry points bind to native code linked into the player binary rather
        /// than to a separate library. Numbers such as score, interval and level are passed as
        /// strings, the same form the Android calls use.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "SubmitScoreIOS")]
        private static extern void SubmitScoreIOS(string score);

        [DllImport("__Internal", EntryPoint = "SendCustomEventIOS")]
        private static extern void SendCustomEventIOS(string eventName, string jsonString);

        [DllImport("__Internal", EntryPoint = "ShowIntAdIOS")]
        private static extern void ShowIntAdIOS();

        [DllImport("__Internal", EntryPoint = "ShowRewardIOS")]
        private static extern void ShowRewardIOS();

        [DllImport("__Internal", EntryPoint = "IOSOnSDKManagerCreated")]
        private static extern void IOSOnSDKManagerCreated(string args);

        [DllImport("__Internal", EntryPoint = "SetupFreePushTaskIOS")]
        private static extern void SetupFreePushTaskIOS(string interval);

        [DllImport("__Internal", EntryPoint = "GotPlayerLevelIOS")]
        private static extern void GotPlayerLevelIOS(string level);

        [DllImport("__Internal", EntryPoint = "RestoreProductsIOS")]
        private static extern void RestoreProductsIOS();

        [DllImport("__Internal", EntryPoint = "BuyProductIOS")]
        private static extern void BuyProductIOS(string productId);

        [DllImport("__Internal", EntryPoint = "ConsumePurchaseIOS")]
        private static extern void ConsumePurchaseIOS(string puchaseData);
        
        /// <summary>
        /// Analytics payloads, one per event type. SendEvent serializes whatever the fields hold at
        /// that moment, and nothing resets them afterwards, so a field left unset keeps its value
        /// from the previous event of the same type.
        /// </summary>
        public WorkComplete WorkCompleteObj { get; set; }
        public BurgerUnlock BurgerUnlockObj { get; set; }
        public BurgerLevelUp BurgerLevelupObj { get; set; }
        public PlayerLevelUp PlayerLevelupObj { get; set; }
        public SceneUpgrade SceneUpgradeObj { get; set; }
        public PlayTime PlayTimeObj { get; set; }
        public PlayDay PlayDayObj { get; set; }
        public RewardAdSource RAdSource { get; set; }
        public InterstAdSource IntAdSource { get; set; }

        public OfflineReward OfflineReward { get; set; }
        public SceneUnlock SceneUnlock { get; set; }
        public SuperBurger SuperBurger { get; set; }
        public VipCustomer VipCustomer { get; set; }
        public DiamondTry DiamondTry { get; set; }
        public DiamondSuccess DiamondSuccess { get; set; }
        public IAPTry IAPTry { get; set; }
        public IAPSuccess IAPSuccess { get; set; }
        public Earning_AD EarningAD { get; set; }
        public EnterGame EnterGame { get; set; }
        public TaskUE Task { get; set; }
        public TreasureReward TreasureReward { get; set; }
        public NewGift NewGift { get; set; }
        public Guide_Pt Guide { get; set; }
        public Achievement_Pt Achievement { get; set; }
        public Challenge_Pt Challenge { get; set; }
        /// <summary>
        /// Requester and ad type from the latest ShowRewardVideo call, which the video result
        /// handlers report to. They are assigned only there and never cleared, so a late result
        /// reaches the most recent requester.
        /// </summary>
        private IAdSource mAdSource;
        private AdType mAdType;

        /// <summary>
        /// Static, so every instance of this manager shares one cached activity reference;
        /// GetJavaObject fills it on first use.
        /// </summary>
        private static AndroidJavaObject JavaObject;

        /// <summary>
        /// Creates only the payloads that are null, so calling Init again keeps existing objects
        /// and their field values. The Get*Params methods serialize these properties, so Init needs
        /// to run before events are sent.
        /// </summary>
        public void Init()
        {
            if (WorkCompleteObj == null)
            {
                WorkCompleteObj = new WorkComplete();
            }

            if (BurgerUnlockObj == null)
            {
                BurgerUnlockObj = new BurgerUnlock();
            }

            if (BurgerLevelupObj == null)
            {
                BurgerLevelupObj = new BurgerLevelUp();
            }

            if (PlayTimeObj == null)
            {
                PlayTimeObj = new PlayTime();
            }

            if (PlayDayObj == null)
            {
                PlayDayObj = new PlayDay();
            }

            if (RAdSource == null)
            {
                RAdSource = new RewardAdSource();
            }

            if (IntAdSource == null)
            {
                IntAdSource = new InterstAdSource();
            }

            if (PlayerLevelupObj == null)
            {
                PlayerLevelupObj = new PlayerLevelUp();
            }

            if (SceneUpgradeObj == null)
            {
                SceneUpgradeObj = new SceneUpgrade();
            }

            if (OfflineReward == null)
            {
                OfflineReward = new OfflineReward();
            }

            if (SceneUnlock == null)
            {
                SceneUnlock = new SceneUnlock();
            }

            if (SuperBurger == null)
            {
                SuperBurger = new SuperBurger();
            }

            if (VipCustomer == null)
            {
                VipCustomer = new VipCustomer();
            }

            if (IAPTry == null)
            {
                IAPTry = new IAPTry();
            }

            if (IAPSuccess == null)
            {
                IAPSuccess = new IAPSuccess();
            }

            if (DiamondTry == null)
            {
                DiamondTry = new DiamondTry();
            }

            if (DiamondSuccess == null)
            {
                DiamondSuccess = new DiamondSuccess();
            }

            if (EarningAD == null)
            {
                EarningAD = new Earning_AD();
            }

            if (EnterGame == null)
            {
                EnterGame = new EnterGame();
            }

            if (Task == null)
            {
                Task = new TaskUE();
            }

            if (TreasureReward == null)
            {
                TreasureReward = new TreasureReward();
            }

            if (NewGift == null)
            {
                NewGift = new NewGift();
            }

            if (Guide == null)
            {
                Guide = new Guide_Pt();
            }

            if (Achievement == null)
            {
                Achievement = new Achievement_Pt();
            }

            if (Challenge == null)
            {
                Challenge = new Challenge_Pt();
            }

            // The startup notice and push text go to Java only while Global.SDKOfflineNotified is
            // false; this method does not change that flag.
            if(!Global.SDKOfflineNotified)
            {
                AndroidJavaObject _jobj = GetJavaObject();
                if(_jobj != null)
                {
                    _jobj.Call("OnSDKManagerCreated", new object[]{string.Empty});
                    // The four push texts travel as one string built by JoinPushMessageText.
                    _jobj.Call("SetLocalizedPushMessageText", new object[]{JoinPushMessageText()});
                }
            }
        }

        public void RefreshPushMessageText()
        {
            // Rebuilds the push text from the current localized strings and sends it again, the
            // same call Init makes at startup.
            AndroidJavaObject _jobj = GetJavaObject();
            if (_jobj != null)
            {
                _jobj.Call("SetLocalizedPushMessageText", new object[] { JoinPushMessageText() });
            }
        }

        public void PauseGame()
        {
            // The coroutine waits for the end of the frame, so the pause happens after the current
            // frame has rendered rather than in the middle of it.
            StartCoroutine(innerPause());
        }

        private IEnumerator innerPause()
        {
            yield return new WaitForEndOfFrame();
            GameEntry.Base.PauseGame();
        }

        public void ResumeGame()
        {
            GameEntry.Base.ResumeGame();
        }

        public void SetupFreePushTask(long interval)
        {
            int playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            // Players at level 3 or below get no push task. Example: level 3 returns here; level 4
            // with interval 7200 sends the string "7200".
            if(playerLevel <= 3)
            {
                return;
            }
            AndroidJavaObject _jobj = GetJavaObject();
            if(_jobj != null)
            {
                _jobj.Call("SetupFreePushTask", new object[]{interval.ToString()});
            }
        }

        public void SubmitScore(int score)
        {
            AndroidJavaObject _jobj = GetJavaObject();
            if(_jobj != null)
            {
                // The score is sent as its decimal string, for example 1500 becomes "1500".
                _jobj.Call("SubmitScore", new object[]{score.ToString()});
            }
        }

        private string JoinPushMessageText()
        {
            string freeGems = LocalizeFormatHelper.GetLocalizedString("Push_FreeGems");
            string twoHours = LocalizeFormatHelper.GetLocalizedString("Push_2Hours");
            string oneDay = LocalizeFormatHelper.GetLocalizedString("Push_24Hours");
            string twoDay = LocalizeFormatHelper.GetLocalizedString("Push_48Hours");
            // Example: with localized texts A, B, C and D the result is "A||B||C||D"; the order
            // free gems, two hours, one day, two days is fixed by this format string.
            return string.Format("{0}||{1}||{2}||{3}", freeGems, twoHours, oneDay, twoDay);
        }

        public Pair<string, string> GetWorkCompleteParams()
        {
            // Each Get*Params method pairs a fixed event name (First) with the JSON of its payload
            // (Second), which is how SendEvent passes them on. Each name is sent exactly as
            // written here, including its case.
            return new Pair<string, string>("work_complete", JsonUtility.ToJson(WorkCompleteObj));
        }

        public Pair<string, string> GetBurgerUnlockParams()
        {
            return new Pair<string, string>("burger_unlock", JsonUtility.ToJson(BurgerUnlockObj));
        }

        public Pair<string, string> GetBurgerLevelupParams()
        {
            return new Pair<string, string>("burger_levelup", JsonUtility.ToJson(BurgerLevelupObj));
        }

        public Pair<string, string> GetPlayerLevelupParams()
        {
            return new Pair<string, string>("player_levelup", JsonUtility.ToJson(PlayerLevelupObj));
        }

        public Pair<string, string> GetPlayTimeParams()
        {
            return new Pair<string, string>("playtime", JsonUtility.ToJson(PlayTimeObj));
        }

        public Pair<string, string> GetPlayDayParams()
        {
            return new Pair<string, string>("playday", JsonUtility.ToJson(PlayDayObj));
        }

        public Pair<string, string> GetSceneUpgradeParams()
        {
            return new Pair<string, string>("scene_upgrade", JsonUtility.ToJson(SceneUpgradeObj));
        }

        public Pair<string, string> GetInterstitialAdSourceParams()
        {
            return new Pair<string, string>("active_interstitial", JsonUtility.ToJson(IntAdSource));
        }

        public Pair<string, string> GetRewardAdParams()
        {
            return new Pair<string, string>("active_rewardvideo", JsonUtility.ToJson(RAdSource));
        }

        public Pair<string, string> GetOfflineParams() 
        {
            return new Pair<string, string>("offline_reward", JsonUtility.ToJson(OfflineReward));
        }

        public Pair<string, string> GetSceneUnlockParams() 
        {
            return new Pair<string, string>("scene_unlock", JsonUtility.ToJson(SceneUnlock));
        }

        public Pair<string, string> GetSuperBurgerParams() 
        {
            return new Pair<string, string>("superBurger", JsonUtility.ToJson(SuperBurger));
        }

        public Pair<string, string> GetVipCustomerParams() 
        {
            return new Pair<string, string>("VipCustomer", JsonUtility.ToJson(VipCustomer));
        }

        public Pair<string, string> GetIAPTryParams() 
        {
            return new Pair<string, string>("IAP_try", JsonUtility.ToJson(IAPTry));
        }

        public Pair<string, string> GetIAPSuccessParams() 
        {
            return new Pair<string, string>("IAP_success", JsonUtility.ToJson(IAPSuccess));
        }

        public Pair<string, string> GetDiamondTryParams() 
        {
            return new Pair<string, string>("diamond_try", JsonUtility.ToJson(DiamondTry));
        }

        public Pair<string, string> GetDiamondSuccessParams() 
        {
            return new Pair<string, string>("diamond_success", JsonUtility.ToJson(DiamondSuccess));
        }

        public Pair<string, string> GetEarningADParams() 
        {
            return new Pair<string, string>("earning_AD", JsonUtility.ToJson(EarningAD));
        }

        public Pair<string, string> GetEnterGameParams() 
        {
            return new Pair<string, string>("EnterGame", JsonUtility.ToJson(EnterGame));
        }

        public Pair<string, string> GetTaskParams() 
        {
            return new Pair<string, string>("Task", JsonUtility.ToJson(Task));
        }

        public Pair<string, string> GetTreasureRewardParams() 
        {
            return new Pair<string, string>("TreasureReward", JsonUtility.ToJson(TreasureReward));
        }

        public Pair<string, string> GetNewGiftParams() 
        {
            return new Pair<string, string>("Newgift", JsonUtility.ToJson(NewGift));
        }

        public Pair<string, string> GetGuideParams()
        {
            return new Pair<string, string>("guide", JsonUtility.ToJson(Guide));
        }

        public Pair<string, string> GetAchivementParams()
        {
            return new Pair<string, string>("achivement", JsonUtility.ToJson(Achievement));
        }

        public Pair<string, string> GetChallengeParams()
        {
            return new Pair<string, string>("challenge", JsonUtility.ToJson(Challenge));
        }

        public void Reset()
        {

        }

        public void ShowRewardVideo(IAdSource adSource, AdType adType)
        {	
            // The requester is stored before asking Java to show a video, so the result handlers
            // can report to it. A second call before the first result replaces the first
            // requester.
            mAdSource = adSource;
            mAdType = adType;
            AndroidJavaObject androidJavaObject = GetJavaObject();
            if (androidJavaObject != null)
            {
               androidJavaObject.Call("ShowRewardVideo", new object[]{string.Empty});
            }
		}

        private AndroidJavaObject GetJavaObject()
        {
            // Looks up UnityPlayer.currentActivity once and keeps it in the static field for later
            // calls; if the lookup yields null, it is tried again on the next call.
            if (JavaObject == null)
            {
                JavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            }
			return JavaObject;
        }

        public void SendEvent(SDKStatisticsEventType type)
        {
            // The activity is fetched before the switch, and the Java call is skipped when it is
            // null, but the payload is still serialized first.
            AndroidJavaObject androidJavaObject = GetJavaObject();
            Pair<string, string> p;
            switch(type)
            {
                case SDKStatisticsEventType.WorkComplete:
                    p = GetWorkCompleteParams();
                    break;
                case SDKStatisticsEventType.BurgerUnlock:
                    p = GetBurgerUnlockParams();
                    break;
                case SDKStatisticsEventType.PlayTime:
                    p = GetPlayTimeParams();
                    break;
                case SDKStatisticsEventType.PlayDay:
                    p = GetPlayDayParams();
                    break;
                case SDKStatisticsEventType.RewardAd:
                    p = GetRewardAdParams();
                    break;
                case SDKStatisticsEventType.InterstAd:
                    p = GetInterstitialAdSourceParams();
                    break;
                case SDKStatisticsEventType.BurgerLevelUp:
                    p = GetBurgerLevelupParams();
                    break;
                case SDKStatisticsEventType.PlayerLevelUp:
                    p = GetPlayerLevelupParams();
                    break;
                case SDKStatisticsEventType.SceneUpgrade:
                    p = GetSceneUpgradeParams();
                    break;
                case SDKStatisticsEventType.OfflineReward:
                    p = GetOfflineParams();
                    break;
                case SDKStatisticsEventType.SceneUnlock:
                    p = GetSceneUnlockParams();
                    break;
                case SDKStatisticsEventType.SuperBurger:
                    p = GetSuperBurgerParams();
                    break;
                case SDKStatisticsEventType.VipCustomer:
                    p = GetVipCustomerParams();
                    break;
                case SDKStatisticsEventType.IAPTry:
                    p = GetIAPTryParams();
                    break;
                case SDKStatisticsEventType.IAPSuccess:
                    p = GetIAPSuccessParams();
                    break;
                case SDKStatisticsEventType.DiamondTry:
                    p = GetDiamondTryParams();
                    break;
                case SDKStatisticsEventType.DiamondSuccess:
                    p = GetDiamondSuccessParams();
                    break;
                case SDKStatisticsEventType.EarningAD:
                    p = GetEarningADParams();
                    break;
                case SDKStatisticsEventType.EnterGame:
                    p = GetEnterGameParams();
                    break;
                case SDKStatisticsEventType.Task:
                    p = GetTaskParams();
                    break;
                case SDKStatisticsEventType.TreasureReward:
                    p = GetTreasureRewardParams();
                    break;
                case SDKStatisticsEventType.NewGift:
                    p = GetNewGiftParams();
                    break;
		        case SDKStatisticsEventType.Guide:
                    p = GetGuideParams();
                    break;
                case SDKStatisticsEventType.Achivement:
                    p = GetAchivementParams();
                    break;
                case SDKStatisticsEventType.Challenge:
                    p = GetChallengeParams();
                    break;
                default:
                    // Event types without a case send a null name and a null payload rather than
                    // returning early.
                    p = new Pair<string, string>(null, null);
                    break;
            }
     
			if (androidJavaObject != null)
            {
               androidJavaObject.Call("SendCustomEvent", new object[]{p.First, p.Second});
            }
        }

        public void SendPlayerLevelMessage(string msg)
        {
            AndroidJavaObject androidJavaObject = GetJavaObject();
			if (androidJavaObject != null)
            {
               // msg is passed through unchanged as GotPlayerLevel's only argument.
               androidJavaObject.Call("GotPlayerLevel", new object[]{msg});
            }
        }

        public void ShowIntAd()
        {
            // Unlike ShowRewardVideo, no ad source or type is stored here.
            AndroidJavaObject androidJavaObject = GetJavaObject();
            if (androidJavaObject != null)
            {
               androidJavaObject.Call("ShowInterstitialAD", new object[]{});
            }
        }

        public void OnVideoReady(string msg)
        {
            // Only logs; msg is ignored and no ad source is notified.
            Debug.Log("reward video loaded");
        }

        public void OnRewardVideoCompleted(string msg)
        {
            // Records the completion time in Global.IntAdShowTime, then reports success with the
            // ad type saved by ShowRewardVideo. If no video was ever requested, only the time is
            // set.
            Global.IntAdShowTime = DateTime.Now;
            if(mAdSource != null)
            {
                mAdSource.AdEvent(true, mAdType);
            }
        }

        public void OnVideoFailed(string msg)
        {
            // The tip form opens with the Tips_UnAdvertisement key first, then failure is reported
            // to the stored requester with the saved ad type.
            GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, "Tips_UnAdvertisement");
            if(mAdSource != null)
            {
                mAdSource.AdEvent(false, mAdType);
            }
        }

        public void RestoreProducts()
        {
            AndroidJavaObject androidJavaObject = GetJavaObject();
            if (androidJavaObject != null)
            {
               // The Java method receives an empty argument array.
               androidJavaObject.Call("RestoreProducts", new object[]{});
            }
        }

        public void BuyProduct(string productId)
        {
            AndroidJavaObject androidJavaObject = GetJavaObject();
			if (androidJavaObject != null)
            {
               androidJavaObject.Call("BuyProduct", new object[]{productId});
            }
        }

        public void OnProductBought(string purchaseData)
        {
            // Success path: a pooled ProductBoughtArgs gets both properties set and is fired.
            // Clear resets nothing, so every fire site sets every property itself to keep stale
            // pooled values out.
            ProductBoughtArgs args = ReferencePool.Acquire<ProductBoughtArgs>();
            args.EventData = purchaseData;
            args.Success = true;
            GameEntry.Event.Fire(this, args);
        }

        //召回商品
        public void OnRestoreProduct(string productId)
        {
            // Each known product id sets its unlock flags in persistent data; the first id also
            // adds one to the TotalGetFreshCount achievement. Any other id changes nothing here.
            if(productId == "burger.tapper.freshgift.1")
            {
                GameEntry.PersistentData.SetNewPlayerGiftFlag(true);
                GameEntry.PersistentData.SetNoAdFlag(true);			    
                AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalGetFreshCount, (BigInteger)1L);    
            }
            else if(productId == "burger.tapper.freshgift.3")
            {
                GameEntry.PersistentData.SetNoAdFlag(true);
            }
            else if(productId == "burger.tapper.manager.1")
            {
                GameEntry.PersistentData.SetLobbyFlag(true);
            }
            else if(productId == "burger.tapper.manager.2")
            {
                GameEntry.PersistentData.SetDutyFlag(true);
            }
             //fire event
            ProductRestoreArgs args = ReferencePool.Acquire<ProductRestoreArgs>();
            // The restore event fires for every id, known or not, carrying the id exactly as
            // received.
            args.ProductId = productId;
            GameEntry.Event.Fire(this, args);
        }

        public void ConsumePurchase(string puchaseData)
        {
            AndroidJavaObject androidJavaObject = GetJavaObject();
            if (androidJavaObject != null)
            {
               // The purchase data string is forwarded unchanged to Java's ConsumePurchase.
               androidJavaObject.Call("ConsumePurchase", new object[]{puchaseData});
            }
        }

        public void OnBoughtFailed(string msg)
        {
            // Failure path: Success is false and EventData holds the failure message instead of
            // purchase data, so handlers need to check Success before reading EventData.
            ProductBoughtArgs args = ReferencePool.Acquire<ProductBoughtArgs>();
            args.Success = false;
            args.EventData = msg;
            GameEntry.Event.Fire(this, args);
        }

        // interval: 从后台回到前台的时间间隔，单位s
        public void BackgroundBonus(string interval)
        {
            // int.Parse throws on text that is not an integer, such as an empty string. Zero or
            // negative values are ignored; for example "120" calls CheckOfflineReward(120), while
            // "0" does nothing.
            int seconds = int.Parse(interval);
            if(seconds > 0)
            {
                Global.CheckOfflineReward(seconds);
            }
        }
    }

    public class ProductBoughtArgs : GameEventArgs
    {
        /// <summary>
        /// Derived from the type's hash code once, and Id returns it for every instance, so all
        /// ProductBoughtArgs share one event id.
        /// </summary>
        public static readonly int EventId = typeof(ProductBoughtArgs).GetHashCode();

        public ProductBoughtArgs()
        {

        }

        public string EventData { get; set; }

        public bool Success { get; set; }

        public override int Id
        {
			get 
			{
				return EventId;
			}
		}

		/// <summary>
		/// Resets nothing, so a pooled instance keeps EventData and Success from its last use until
		/// they are set again.
		/// </summary>
		public override void Clear()
		{

		}
    }

    public class ProductRestoreArgs : GameEventArgs
    {
        /// <summary>
        /// Same pattern as ProductBoughtArgs: one id for the whole type, returned by Id.
        /// </summary>
        public static readonly int EventId = typeof(ProductRestoreArgs).GetHashCode();

        public ProductRestoreArgs()
        {

        }

        public string ProductId { get; set; }

        public override int Id
        {
			get 
			{
				return EventId;
			}
		}

		/// <summary>
		/// Resets nothing, so a pooled instance keeps its ProductId until OnRestoreProduct sets it
		/// again.
		/// </summary>
		public override void Clear()
		{

		}
    }

    // 工作时点击推出游戏
    public class WorkComplete
    {
        /// <summary>
        /// Payload field names become the JSON keys when JsonUtility serializes these classes, so
        /// renaming a field changes the key that is sent.
        /// </summary>
        public string method;// wait/direct
        public bool golden;// 暴击
    }

    // 购买新汉堡
    public class BurgerUnlock
    {
        public int type;
    }

    // 汉堡升级
    public class BurgerLevelUp
    {
        public int level; // 释放升级的等级
        public int type; // 汉堡类型
        public int playerlevel; // 玩家当前等级
    }

    // 顾客等级升级
    public class PlayerLevelUp
    {
        public int level; // 升级等级
        public int multiple_type;// waiting-time/income/free
    }

    // 场景升级
    public class SceneUpgrade
    {
        public int level; // 场景升级等级
        public string content; // 场景升级奖励
    }

    // 玩家每次游戏停留时长
    public class PlayTime
    {
        /// <summary>
        /// A string, so the coin total appears quoted in the JSON rather than as a number.
        /// </summary>
        public string coin; // 累计获得coin
    }

    // 玩家每日游戏累计时长
    public class PlayDay
    {
        public string coin; // 累计获得coin
    }

    // 激励广告不同触发点强度
    public class RewardAdSource
    {
        public string source; // 激励广告触发点（"Welcome, noad_work, noad_x2_offline, noad_lvup_5, noad_lvup_15, noad_lvup_25, noad_lvup_35 "）
        public int level; //场景
    }

    // 插屏广告不同触发点强度
    public class InterstAdSource
    {
        public string source; // 插屏广告触发点
    }

    // 离线奖励
    public class OfflineReward {
        public int time; // 离线时间
        public int level; // 切换到该场景前的最大等级
    }

    // 解锁新场(场景显示框出现提示，置灰不允许点击)
    public class SceneUnlock {
        public int level; // 原来场景对应等级
        public int scene; // 需要切换到的场景
        public string method; // diamond/actve；钻石解锁还是看广告解锁
    }

    // 超级汉堡倍数
    public class SuperBurger {
        public int lv; // bone的等级
        public int level; // 单次超级汉堡倍数（小于某倍数出现"冻结") 
    }

    // vip顾客
    public class VipCustomer
    {
        public int lv; // vip customer click lv
        public int level; // 倍数汉堡倍数
    }

    // 钻石购买提示(钻石显示框出现提示，置灰不允许点击)
    public class DiamondTry
    {
        public string goods; // 商品
        public int level; // 场景
        public int diamond; // 钻石数量
    }

    // 钻石购买成功(钻石购买成功)
    public class DiamondSuccess
    {
        public string goods; // 商品
        public int level; // 购买时场景
        public int diamond; // 消耗钻石数量
    }

    // 内购购买提示
    public class IAPTry
    {
        public string goods; // 内购
    }

    // 内购购买成功
    public class IAPSuccess
    {
        public string goods; // 内购
    }

    // 挣广告状态(挣广告获得量每次update统计)
    public class Earning_AD
    {
        public int status; // 点击挣广告-1/挣广告完成-2
    }

    // 启动游戏
    public class EnterGame
    {
        public int status; // 启动-1
    }

    // 任务完成列表
    public class TaskUE
    {
        public int type; // 任务类型
        public int playerlevel; // 完成任务时顾客等级
    }

    // 领取连续汉堡宝箱(场景显示框出现领取宝箱提示) 
    public class TreasureReward
    {
        public int sceneId; // 场景id
        public int treasureType; // 宝箱类型，line(连线宝箱)
        public int playerlevel; // 领取宝箱时顾客等级
    }

    // 新手礼包
    public class NewGift
    {
        public string method; // active/purchase/ignore 看广告领取、付费领取、忽略
    }

    // 引导完成(引导步骤完成时)
    public class Guide_Pt
    {
        public int status; // atm点击引导-1/引导 运送汉堡完成-2/引导完成-3/超时引导完成-4
    }

    // 成就奖杯(成就)(成就奖杯开始或者完成时触发)
    public class Achievement_Pt
    {
        public int type; // 晋升途径
        public int level; // 倍数
    }

    // 挑战模式(挑战任务开始或者完成时触发)
    public class Challenge_Pt
    {
        public int type; // 挑战模式
        /// <summary>
        /// Stored as an int, so the JSON carries 0 or 1, not a word.
        /// </summary>
        public int status; // 0-进入挑战，1-完成挑战
        public int level; // 等级
    }

    public class PurchaseData
    {
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public int purchaseState;
        public string developerPayload;
        public string purchaseToken;       
    }
}
