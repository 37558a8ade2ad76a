/*
 * Runs the main gameplay state of the procedure state machine. On entry it starts the music, sends
 * the play-day and play-time statistics while Global.PlayDaySent is false, subscribes to common
 * and burger checkout events, spawns the scene background entity and opens the game form. Most
 * game reactions arrive through OnCommonEvent, which dispatches on the event type to the
 * background logic (mBackground) and to the game form found through uiGameId, then may re-check
 * the task tip. Burger checkouts add coins and score to persistent data and are passed on as a
 * BurgerOutEvent. mBackground is set only when the background reports BackgroundReady, so the
 * handlers that use it depend on that event having arrived first.
 */
using GameFramework;
using System;
using System.Collections;
using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Localization;
using GameFramework.Procedure;
using UnityEngine;
using System.Linq;
using GameFramework.ObjectPool;

namespace BurgerIdle
{
    public class ProcedureMain : ProcedureBase
    {
        /// <summary>
        /// Serial id of the most recently requested background entity. Each ShowBackground call
        /// replaces it, and the BackgroundReady case uses it to fetch the new background's logic.
        /// </summary>
        private int bgEntityId;
        /// <summary>
        /// Serial id of the open game form, or -1 until OpenUIForm returns one. OnBurgerCheckOut
        /// skips the form refresh while it is negative.
        /// </summary>
        private int uiGameId;
        /// <summary>
        /// Frame countdown for the delayed new gift form. -1 means idle, and 0 starts the count
        /// that OnUpdate advances.
        /// </summary>
        private int delayCounter;
        /// <summary>
        /// Logic of the current background entity. It is null from OnEnter until BackgroundReady,
        /// and after a scene swap it still points at the hidden background until the next
        /// BackgroundReady.
        /// </summary>
        private GameBackground mBackground;

        public ProcedureMain()
        {
        }


        /// <summary>
        /// Resets the per-visit fields and subscribes before ShowBackground and ShowMainForm.
        /// Events such as BackgroundReady and GameFormShown, raised by the new background and form,
        /// then find the handlers attached.
        /// </summary>
        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            GameEntry.Sound.PlayMusic(1);

            // Entering this state always starts in normal, non-challenge mode. Challenges set the
            // flag again through the StartChallenge callback.
            Global.InChallenge = false;
            // The statistics are sent only while the flag is false, and the flag is set before
            // sending. Both payloads carry the current coin count formatted by CustomString.
            if (!Global.PlayDaySent)
            {
                Global.PlayDaySent = true;
                var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkManager.PlayDayObj.coin = GameEntry.PersistentData.GetCoinCount().CustomString();
                sdkManager.PlayTimeObj.coin = GameEntry.PersistentData.GetCoinCount().CustomString();
                sdkManager.SendEvent(SDKStatisticsEventType.PlayTime);
                sdkManager.SendEvent(SDKStatisticsEventType.PlayDay);
            }
            // Clears values left from an earlier visit, so the new form id and the background from
            // this visit are not mixed with old ones.
            mBackground = null;
            uiGameId = -1;
            delayCounter = -1;
            GameEntry.Event.Subscribe(CommonEvent.EventId, OnCommonEvent);
            GameEntry.Event.Subscribe(BurgerCheckOutEvent.EventId, OnBurgerCheckOut);

            ShowBackground();
            ShowMainForm();
            GuideInstance.Instance.Start(this);
            AchievementInstance.Instance.Start();
        }

        /// <summary>
        /// Removes the two handlers added in OnEnter. Otherwise they would keep reacting after this
        /// state is left, and a later OnEnter would attach them a second time.
        /// </summary>
        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            base.OnLeave(procedureOwner, isShutdown);
            GameEntry.Event.Unsubscribe(CommonEvent.EventId, OnCommonEvent);
            GameEntry.Event.Unsubscribe(BurgerCheckOutEvent.EventId, OnBurgerCheckOut);
        }

        /// <summary>
        /// The delay counts update calls, not seconds. After DelayShowNewPlayerForm sets
        /// delayCounter to 0, each update adds 1. On the 31st update the value is 31, which passes
        /// 30, so the counter returns to -1 and NewGiftForm opens once.
        /// </summary>
        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);
            if (delayCounter >= 0)
            {
                delayCounter += 1;
                if (delayCounter > 30)
                {
                    delayCounter = -1;
                    GameEntry.UI.OpenUIForm(UIFormId.NewGiftForm);
                }
            }
        }


        /// <summary>
        /// Computes the coin value of a checked-out burger. A burger with IsAdvBurger == 1 uses
        /// AdvBurgerCoin, and any other uses BurgerCoin with the golden flag. The same amount is
        /// added to both the score and the coin count. The code then refreshes the open form and
        /// the workstation board and announces the added coins as a BurgerOutEvent.
        /// </summary>
        private void OnBurgerCheckOut(object sender, GameEventArgs e)
        {
            var evt = (BurgerCheckOutEvent)e;
            BigInteger coin;
            if (evt.Burger.IsAdvBurger == 1)
                coin = BurgerUtility.AdvBurgerCoin();
            else
            {
                coin = BurgerUtility.BurgerCoin(evt.Burger, evt.IsGolden);
            }
            BigInteger score = GameEntry.PersistentData.GetScore();
            BigInteger coins = GameEntry.PersistentData.GetCoinCount();

            coins += coin;
            GameEntry.PersistentData.SetScore(score + coin);
            GameEntry.Sound.PlaySound(Constant.Sound.GotCoin);
            GameEntry.PersistentData.SetCoinCount(coins);
            // The form refresh is skipped while no game form id has been stored, and the board
            // update still runs.
            if (uiGameId >= 0)
            {
                GetGameForm().UpdateScoreAndCoins();
            }
            UpdateWorkstationBoard();

            // Takes the event args from GameFramework's ReferencePool, which is how its event args
            // are allocated. Listeners receive the coin amount just added.
            BurgerOutEvent burgerOutEvent = ReferencePool.Acquire<BurgerOutEvent>();
            burgerOutEvent.AddedCoin = coin;
            GameEntry.Event.Fire(this, burgerOutEvent);
        }

        /// <summary>
        /// Casts the logic of the form looked up by uiGameId. The lookup result is dereferenced
        /// directly, so callers need the game form to be open.
        /// </summary>
        public GameForm GetGameForm()
        {
            return (GameForm)GameEntry.UI.GetUIForm(uiGameId).Logic;
        }

        /// <summary>
        /// Returns null until the first BackgroundReady of this visit.
        /// </summary>
        public GameBackground GetGameBackground()
        {
            return mBackground;
        }

        /// <summary>
        /// Forwards to the background logic and needs mBackground to be set.
        /// </summary>
        private void UpdateWorkstationBoard()
        {
            mBackground.UpdateWorkstationBoard();
        }

        /// <summary>
        /// Arms OnUpdate's frame countdown only when Global.WillShowNewGiftForm allows it. A second
        /// call during the countdown restarts it from 0.
        /// </summary>
        public void DelayShowNewPlayerForm()
        {
            if (Global.WillShowNewGiftForm())
            {
                delayCounter = 0;
            }
        }


        /// <summary>
        /// Dispatches every CommonEvent on its EventType. The TaskFormClosing and GameFormShown
        /// cases set checkTask, and the task-tip chain at the end then re-evaluates all task types.
        /// </summary>
        private void OnCommonEvent(object sender, GameEventArgs e)
        {
            var evt = (CommonEvent)e;
            bool checkTask = false;
            switch (evt.EventType)
            {
                case CommonEventType.BackgroundReady:
                    {
                        // Uses bgEntityId from the latest ShowBackground, so after a scene switch
                        // or challenge swap this replaces mBackground with the new background and
                        // starts it.
                        mBackground = (GameBackground)GameEntry.Entity.GetEntity(bgEntityId).Logic;
                        mBackground.StartGame();
                    }
                    break;
                case CommonEventType.TaskFormClosing:
                    checkTask = true;
                    break;
                // On level-up the background and guide are updated and LevelUpForm opens. The
                // switch tip appears if any locked scene can now be unlocked by diamond, and
                // failing that by ad.
                case CommonEventType.PlayerLevelUpgrade:
                    {
                        mBackground.UpgradePlayerLevel();
                        var gameForm = GetGameForm();
                        GameEntry.UI.OpenUIForm(UIFormId.LevelUpForm);
                        
                        var list = CanUnlockSceneByDiamond();
                        if (list.Count > 0)
                        {
                            gameForm.ShowSwitchTipImage();
                        }
                        else
                        {
                            list = CanUnlockSceneByAd();
                            if (list.Count > 0)
                            {
                                gameForm.ShowSwitchTipImage();
                            }
                        }
                        // Checks only while no task tip is shown, so this check never hides a tip
                        // that is already visible.
                        if (!gameForm.TaskTipShown())
                        {
                            bool result = CheckTask(TaskType.PlayerLevelTask);
                            gameForm.SwitchTaskTip(result);
                        }
                       
                        // Level 3 or more passes the PlayerLevelTo3 guide step. A lower level only
                        // removes that step's guide hand, so the step stays open.
                        if (!GuideInstance.Instance.HasPassGuide(GuideStepEnum.PlayerLevelTo3))
                        {
                            int current = GameEntry.PersistentData.GetPlayerLevel();
                            if (current > 2)
                                GuideInstance.Instance.PassGuide(GuideStepEnum.PlayerLevelTo3);
                            else
                                GuideInstance.Instance._DestroyGuideHand(GuideStepEnum.PlayerLevelTo3);
                        }
                        GuideInstance.Instance._CheckLevelUp();
                    }
                    break;
                case CommonEventType.ConveyorSpeedChanged:
                    mBackground.UpdateMainConveyorSpeed();
                    break;
                case CommonEventType.BurgerFormClosed:
                    mBackground.ShowInterstitialAd(false, 1);
                    break;
                // A spend sent by GameForm checks the function-level task and shows an
                // interstitial with type 2. A spend from any other sender refreshes the coin
                // display and checks the burger-level task instead. Both paths refresh the
                // workstation board.
                case CommonEventType.CoinsSpent:
                    {
                        var gameForm = GetGameForm();
                        int type = 1;
                        if (sender is GameForm)
                        {
                            type = 2;
                            if (!gameForm.TaskTipShown())
                            {
                                var result = CheckTask(TaskType.FunctionLevelTask);
                                gameForm.SwitchTaskTip(result);
                            }
                            mBackground.ShowInterstitialAd(false, type);
                        }
                        else
                        {
                            gameForm.UpdateScoreAndCoins();
                            if (!gameForm.TaskTipShown())
                            {
                                var result = CheckTask(TaskType.BurgerLevelTask);
                                gameForm.SwitchTaskTip(result);
                            }
                        }
                        UpdateWorkstationBoard();

                    }
                    break;
                case CommonEventType.GotLevelBonus:
                    UpdateWorkstationBoard();
                    GetGameForm().UpdateScoreAndCoins();
                    // ExtraData must be a boxed bool here. When it is true no interstitial is
                    // shown, and when it is false ShowInterstitialAd(true, 0) runs.
                    bool userExit = (bool)evt.ExtraData;
                    if (!userExit)
                    {
                        mBackground.ShowInterstitialAd(true, 0);
                    }
                    break;
                case CommonEventType.ShowFreshGift:
                    {
                        DelayShowNewPlayerForm();
                    }
                    break;
                case CommonEventType.GotOfflineBonus:
                    UpdateWorkstationBoard();
                    GetGameForm().UpdateScoreAndCoins();
                    DelayShowNewPlayerForm();
                    break;
                case CommonEventType.ShowAdvBurger:
                    {
                        mBackground.ShowAdvanceBurger();
                        if (!GetGameForm().TaskTipShown())
                        {
                            bool result = CheckTask(TaskType.SpecialTask);
                            GetGameForm().SwitchTaskTip(result);
                        }
                    }
                    break;
                case CommonEventType.ShowVipCustomer:
                    {
                        mBackground.ShowVipCustomer();
                        if (!GetGameForm().TaskTipShown())
                        {
                            bool result = CheckTask(TaskType.SpecialTask);
                            GetGameForm().SwitchTaskTip(result);
                        }
                    }
                    break;
                // ExtraData must be a boxed int scene id. It is saved as the current level before
                // ShowBackground, because ShowBackground reads the DRScene row for the saved
                // level. mBackground still refers to the hidden background until the new one
                // reports BackgroundReady.
                case CommonEventType.SwitchScene:
                    GameEntry.Entity.HideEntity(mBackground.Id);
                    int sceneId = (int)evt.ExtraData;
                    GameEntry.PersistentData.SetCurrentLevel(sceneId);
                    GetGameForm().Clear();
                    ShowBackground();
                    break;

                case CommonEventType.LobbyManagerBought:
                    GetGameForm().UpdateLobbyManagerPanel();
                    break;
                case CommonEventType.DutyManagerBought:
                    GetGameForm().UpdateDutyManagerPanel();
                    break;
                case CommonEventType.TmpEarningBought:
                    GetGameForm().UpdateEarningPanel();
                    break;
                case CommonEventType.SuperBurgerLevelUp:
                    mBackground.UpdateAdvBurgerCount();
                    break;
                case CommonEventType.VipLevelUp:
                    mBackground.UpdateVipBurgerCnt();
                    break;
                // First releases the unused objects of the object pool picked by a full name
                // containing "UI". The background, the game form and the SDK push message texts
                // then refresh their language.
                case CommonEventType.ChangeLanguage:
                    {
                        var uiPool = GameEntry.ObjectPool.GetObjectPool(p => p.FullName.Contains("UI"));
                        uiPool.ReleaseAllUnused();
                        mBackground.ChangeLanguage();
                        GetGameForm().ChangeLanguage();
                        var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                        sdkManager.RefreshPushMessageText();
                    }
                    break;
                case CommonEventType.DiamondChanged:
                    GetGameForm().UpdateDiamondText();
                    break;
                case CommonEventType.BurgerReachMaxLevel:
                    AchievementInstance.Instance.HandleBurgerMaxLevelAchieve();
                    break;
                case CommonEventType.GotNewStar:
                    {
                        if (HasAnyTreasureReward())
                        {
                            GetGameForm().ShowSwitchTipImage();
                        }
                    }
                    break;
                // When the game form appears, the code sets the end-of-switch task check, shows
                // the switch tip if a treasure reward is pending, counts a login day, and runs the
                // guide check.
                case CommonEventType.GameFormShown:
                    checkTask = true;

                    
                    if (HasAnyTreasureReward())
                    {
                        GetGameForm().ShowSwitchTipImage();
                    }

                    System.DateTime today = System.DateTime.Now;
                    // Builds the day key by joining the year and the three-digit day-of-year, e.g.
                    // 2024 and day 5 give 2024005, day 45 gives 2024045. It counts one login
                    // achievement for each new key that is larger than the saved one.
                    int day = int.Parse(string.Format("{0}{1:000}", today.Year, today.DayOfYear));
                    int saveDay = GameEntry.PersistentData.GetIntValue("_AchievementLoginSaveKey", -1);
                    if(day > saveDay)
                    {
                        // Stored without a forced save, so it is written out whenever the data is next
                        // saved.
                        GameEntry.PersistentData.SetIntValue("_AchievementLoginSaveKey", day);
                        AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalLoginDayCount, 1);
                    }
                    GuideInstance.Instance._CheckGameFormShow();
                    break;
                case CommonEventType.GotTreasureReward:
                    {
                        if (HasAnyTreasureReward())
                        {
                            GetGameForm().ShowSwitchTipImage();
                        }
                        else
                        {
                            GetGameForm().HideSwitchTipImage();
                        }
                    }
                    break;
                // Opening the switch form stores the unlock flags for every scene that can
                // currently be unlocked. Because CanUnlockSceneByDiamond and CanUnlockSceneByAd
                // skip flagged scenes, later level-ups do not show the tip again for these scenes.
                // The tip stays only if a treasure reward is pending.
                case CommonEventType.SwitchFormShown:
                    {
                        var diamondScenes = CanUnlockSceneByDiamond();
                        foreach (int unlockId in diamondScenes)
                        {
                            GameEntry.PersistentData.SetCanUnlockByDiamondFlag(unlockId);
                        }
                        var adScenes = CanUnlockSceneByAd();
                        foreach (int unlockId in adScenes)
                        {
                            GameEntry.PersistentData.SetCanUnlockByAdFlag(unlockId);
                        }

                        if (!HasAnyTreasureReward())
                        {
                            GetGameForm().HideSwitchTipImage();
                        }
                    }
                    break;
                case CommonEventType.ManualSpeedUp:
                    AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalUseSpeedUpCount, 1);
                    // The guide step is passed only once. Later speed-ups add to the achievement
                    // count only.
                    if(!GuideInstance.Instance.HasPassGuide(GuideStepEnum.ClickConveyor))
                    {
                        GuideInstance.Instance.PassGuide(GuideStepEnum.ClickConveyor);
                    }
                    break;
                // Global.StartChallenge runs at once. The background swap runs only when the
                // form's StartChallenge calls back, and it sets InChallenge before the challenge
                // background is requested.
                case CommonEventType.StartChallenge:
                    Global.StartChallenge();
                    GetGameForm().StartChallenge(() => {
                        GameEntry.Entity.HideEntity(mBackground.Id);
            
                        Global.InChallenge = true;
                        ShowBackground(startChallenge: true);
                    });
                    break;
                case CommonEventType.ChallengeOver:
                    {
                        // Acts only when the challenge was not won. ChallengeFinished sets
                        // Global.ChallengeSuc inside its callback, so a later ChallengeOver does
                        // nothing.
                        if (!Global.ChallengeSuc)
                        {
                            // Nested callbacks fix the order. The background ends first, then the
                            // form ends, then a normal background is requested, BossForm opens
                            // with user data 3, and the form enters CD mode.
                            mBackground.EndChallenge(false, () => {
                                Global.InChallenge = false;
                                GameEntry.PersistentData.SetPrevBossTime();
                                GetGameForm().EndChallenge(()=> {
                                    GameEntry.Entity.HideEntity(mBackground.Id);
                                    ShowBackground();
                                    GameEntry.UI.OpenUIForm(UIFormId.BossForm, 3);
                                    GetGameForm().SetupCDMode();
                                });
                            });
                            // The failure statistic with status 0 is sent right away, without
                            // waiting for the callbacks above.
                            var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                            sdkManager.Challenge.type = DRChallenge.CurrentChallenge().Id;
                            sdkManager.Challenge.status = 0;
                            sdkManager.Challenge.level = GameEntry.PersistentData.GetPlayerLevel();
                            sdkManager.SendEvent(SDKStatisticsEventType.Challenge);
                        }
                    }
                    break;
                case CommonEventType.ChallengeFinished:
                    {
                        
                        // Runs only after the background's end animation calls back. It marks the
                        // win, stores the boss id with 0, opens BossForm with user data 2, and
                        // sends the challenge statistic with status 1.
                        mBackground.EndChallenge(true, ()=> {
                            Global.ChallengeSuc = true;

                            int id = DRChallenge.CurrentChallenge().Id;
                            GameEntry.PersistentData.SetPrevBossId(id, 0);
                            GameEntry.UI.OpenUIForm(UIFormId.BossForm, 2);
                            var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                            sdkManager.Challenge.type = id;
                            sdkManager.Challenge.status = 1;
                            sdkManager.Challenge.level = GameEntry.PersistentData.GetPlayerLevel();
                            sdkManager.SendEvent(SDKStatisticsEventType.Challenge);
                        });
                    }
                    break;
                // Grants the rewards of DRChallenge.PrevChallenge. Coin adds the BigInteger
                // Second, Diamond adds Second.ToInt(), and Props treats Second as a
                // DRChallengeItem row id and adds one item of that row's Type. Any other reward
                // type is skipped. The displays refresh before the form's end callback swaps back
                // to the normal background.
                case CommonEventType.ChallengeClaimed:
                    {
                        GetGameForm().UpdateChallengeButton();
                        DRChallenge challenge = DRChallenge.PrevChallenge();
                        var rewards = challenge.GetRewards();
                        foreach(var reward in rewards)
                        {
                            if (reward.First == RewardType.Coin)
                            {
                                BigInteger coinCount = GameEntry.PersistentData.GetCoinCount();
                                GameEntry.PersistentData.SetCoinCount(coinCount + reward.Second);
                            }
                            else if (reward.First == RewardType.Diamond)
                            {
                                int diamond = GameEntry.PersistentData.GetDiamondCount();
                                GameEntry.PersistentData.SetDiamondCount(diamond + reward.Second.ToInt());
                            }
                            else if(reward.First == RewardType.Props)
                            {
                                DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(reward.Second.ToInt());
                                int cnt = GameEntry.PersistentData.GetPropertyCount(item.Type);
                                GameEntry.PersistentData.SetPropertyCount(item.Type, cnt + 1);
                            }
                        }
                        GetGameForm().UpdateScoreAndCoins();
                        GetGameForm().UpdateDiamondText();
                        GetGameForm().EndChallenge(()=> {
                            GameEntry.Entity.HideEntity(mBackground.Id);
                            Global.InChallenge = false;
                            ShowBackground();
                            GetGameForm().SetupCDMode();
                        });
                    }
                    break;
                case CommonEventType.PropertyUsed:
                    {
                        // ExtraData must be a boxed PropertyType.
                        PropertyType propertyType = (PropertyType)evt.ExtraData;
                        mBackground.UseProperty(propertyType);
                    }
                    break;
                default:
                    break;
            }
            // Tries the task types in the order burger level, function level, player level, then
            // special. The first type that is met turns the tip on and skips the rest, and only
            // the special task's result can turn it off. For example, with the burger task unmet
            // and the function task met, the tip is shown and the player and special tasks are not
            // checked.
            if (checkTask)
            {
                var result = CheckTask(TaskType.BurgerLevelTask);
                var gameForm = GetGameForm();
                if (result)
                {
                    gameForm.SwitchTaskTip(true);
                }
                else
                {
                    result = CheckTask(TaskType.FunctionLevelTask);
                    if (result)
                    {
                        gameForm.SwitchTaskTip(true);
                    }
                    else
                    {

                        result = CheckTask(TaskType.PlayerLevelTask);
                        if (result)
                        {
                            gameForm.SwitchTaskTip(true);
                        }
                        else 
                        {
                            result = CheckTask(TaskType.SpecialTask);
                            gameForm.SwitchTaskTip(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the ids of scenes other than scene 1 that are still locked, allowed by the
        /// player's level through AdUnlockLevel, and not yet flagged. If the row count equals the
        /// unlocked count minus one, the code treats every scene as unlocked and returns an empty
        /// list; for example, 5 rows and 6 unlocked levels give an empty list. The ids are stored
        /// boxed in an ArrayList.
        /// </summary>
        private ArrayList CanUnlockSceneByAd()
        {
            ArrayList list = new ArrayList(6);
            var rows = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRows(p => p.Id != 1);
            int[] levels = GameEntry.PersistentData.GetUnlockLevels();
            int playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            if (rows.Length == levels.Length - 1)
                return list;

            foreach (var row in rows)
            {
                if (levels.Contains(row.Id))
                    continue;

                if (playerLevel >= row.AdUnlockLevel && !GameEntry.PersistentData.CanUnlockByAdFlag(row.Id))
                {
                    list.Add(row.Id);
                }
            }
            return list;
        }

        /// <summary>
        /// Same scan as CanUnlockSceneByAd, using DiamondUnlockLevel and the diamond unlock flag
        /// instead.
        /// </summary>
        private ArrayList CanUnlockSceneByDiamond()
        {
            ArrayList list = new ArrayList(6);
            var rows = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRows(p => p.Id != 1);
            int[] levels = GameEntry.PersistentData.GetUnlockLevels();
            int playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            if (rows.Length == levels.Length - 1)
                return list;

            foreach (var row in rows)
            {
                if (levels.Contains(row.Id))
                    continue;

                if (playerLevel >= row.DiamondUnlockLevel && !GameEntry.PersistentData.CanUnlockByDiamondFlag(row.Id))
                {
                    list.Add(row.Id);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true at the first unlocked level that has an unclaimed chest for its star count.
        /// Below 7 stars no chest counts. From 7 to 14 stars the copper chest counts, from 15 to 22
        /// copper and silver, and from 23 copper, silver and golden. Each chest is read only if the
        /// previous one was claimed. For example, 16 stars with copper claimed and silver unclaimed
        /// gives true.
        /// </summary>
        private bool HasAnyTreasureReward()
        {
            int[] levels = GameEntry.PersistentData.GetUnlockLevels();
            foreach (var level in levels)
            {
                int starCnt = Global.StarCount(level);
                bool received = false;
                if (starCnt < 7)
                    continue;
                else if (starCnt >= 7 && starCnt < 15)
                {
                    received = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Copper, level);
                }
                else if (starCnt >= 15 && starCnt < 23)
                {
                    received = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Copper, level);
                    if (received)
                    {
                        received = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Silver, level);
                    }
                }
                else
                {
                    received = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Copper, level);
                    if (received)
                    {
                        received = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Silver, level);
                    }
                    if (received)
                    {
                        received = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Golden, level);
                    }
                }

                if (!received)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the form serial id only when OpenUIForm returns one. Otherwise uiGameId stays -1.
        /// </summary>
        private void ShowMainForm()
        {
            
            int? serialId = GameEntry.UI.OpenUIForm(UIFormId.GameForm);
            if (serialId.HasValue)
            {
                uiGameId = serialId.Value;
            }
        }

        /// <summary>
        /// Every call takes a new serial id, so the BackgroundReady case fetches the entity from
        /// the latest request. The scene row comes from the saved current level, and the challenge
        /// flag travels in the entity data.
        /// </summary>
        private void ShowBackground(bool startChallenge = false)
        {
            bgEntityId = GameEntry.Entity.GenerateSerialId();

            var scene = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRow(GameEntry.PersistentData.GetCurrentLevel());
            var bgData = new GameBackgroundData(bgEntityId, scene.BackgroundId, 2) {
                Position = new Vector3(0, 0, 3f), 
            };
            bgData.StartChallenge = startChallenge;
            GameEntry.Entity.ShowGameBackground(bgData);
        }

        /// <summary>
        /// Returns whether the current task of the given type is met, and false when no task
        /// exists. The measured value is compared with TaskTagValue. A function task reads the
        /// price level for FunctionType 1, the speed level for 2, and the customer upgrade level
        /// for anything else, all for the task's scene. A burger task reads the level of burger
        /// TaskTagType. Any other type counts VIP customers shown when TaskTagType is 1 and super
        /// burgers shown otherwise. For example, a FunctionType 2 task with TaskTagValue 10 and a
        /// speed level of 10 gives true.
        /// </summary>
        public static bool CheckTask(TaskType type)
        {
            DRTask task = Global.GetCurrentTask(type);
            if (task != null)
            {
                int playerLevel = GameEntry.PersistentData.GetPlayerLevel();
                if (type == TaskType.PlayerLevelTask)
                {
                    if (task != null && playerLevel >= task.TaskTagValue)
                    {
                        return true;
                    }
                    return false;
                }
                else if (type == TaskType.FunctionLevelTask)
                {
                    int functionLevel = 0;
                    int sceneId = task.SceneId();
                    if (task.FunctionType() == 1)
                    {
                        functionLevel = GameEntry.PersistentData.GetBurgerPriceLevel(sceneId);
                    }
                    else if (task.FunctionType() == 2)
                    {
                        functionLevel = GameEntry.PersistentData.GetSpeedLevel(sceneId);
                    }
                    else
                    {
                        functionLevel = GameEntry.PersistentData.GetCustomerUpgradeLevel(sceneId);
                    }

                    if (functionLevel >= task.TaskTagValue)
                    {
                        return true;
                    }
                    return false;
                }
                else if (type == TaskType.BurgerLevelTask)
                {
                    int burgerLevel = GameEntry.PersistentData.GetBurgerLevel(task.TaskTagType);
                    if (burgerLevel >= task.TaskTagValue)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    int cnt = 0;
                    if (task.TaskTagType == 1)
                    {
                        cnt = GameEntry.PersistentData.GetVipShownCount();
                    }
                    else
                    {
                        cnt = GameEntry.PersistentData.GetSuperBurgerShownCnt();
                    }
                    if (cnt >= task.TaskTagValue)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
    }
}
