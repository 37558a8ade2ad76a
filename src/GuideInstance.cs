/*
 * Tracks which tutorial steps the player has finished, keeping one persistent bool per step under
 * a key built from the step's integer value, and shows a pointing-hand prefab over UI nodes or
 * workstations for steps still pending. Start must run first: it stores the main procedure, seeds
 * the flags on a fresh save, grants steps to players who already have a level, and subscribes to
 * game events. The event handlers and the public check methods decide which hands to create and
 * which steps to pass. PassGuide marks a step done, reports it to the SDK the first time, removes
 * its hand and fires a step-done event.
 */
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using GameFramework.Localization;
using GameFramework.Resource;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BurgerIdle
{
    public class GuideInstance
    {
        /// <summary>
        /// Single shared instance; the private constructor blocks any other.
        /// </summary>
        public static readonly GuideInstance Instance = new GuideInstance();
        /// <summary>
        /// Hand object per step, so each step has at most one tracked hand; entries are added in
        /// asset-load callbacks and removed by _DestroyGuideHand.
        /// </summary>
        private readonly Dictionary<GuideStepEnum, GameObject> _GameObjects = new Dictionary<GuideStepEnum, GameObject>();
        /// <summary>
        /// Key format for persistent flags: a step whose integer value is 5 is stored as Guide_5.
        /// </summary>
        private readonly string _GuideSaveKey = "Guide_{0}";
        /// <summary>
        /// Counts BurgerCheckOutEvent arrivals in memory only; _CheckGameFormShow resets it to zero
        /// while ClickConveyor is pending.
        /// </summary>
        private int _CheckOutCount; //辅助参数

        /// <summary>
        /// Set by Start; handlers and check methods read its game form and background, so Start
        /// must run before they fire.
        /// </summary>
        private ProcedureMain _procedureMain;

        private GuideInstance()
        {
        }

        public void Start(ProcedureMain procedure)
        {
            _procedureMain = procedure;

            // A missing key for step value 1 marks a fresh save; once it is written, later starts
            // skip the seeding.
            if (!GameEntry.PersistentData.HasKey(string.Format(_GuideSaveKey, 1)))
            {
                // Writes false for step values 1 through 9 and the two extra steps below, so their
                // keys exist.
                for (var i = 1; i <= 9; i++) SetGuideState((GuideStepEnum) Enum.ToObject(typeof(GuideStepEnum), i), false);

                SetGuideState(GuideStepEnum.BurgerLevelUp_OpenForm, false);
                SetGuideState(GuideStepEnum.PlayerToTask_Done, false);

                // Runs after seeding, so the flags it sets to true are not overwritten with false.
                _CheckOldPlayerData();
            }

            GameEntry.Event.Subscribe(AdEarningEvent.EventId, _OnAdEarningEvent);
            GameEntry.Event.Subscribe(BurgerCheckOutEvent.EventId, _OnBurgerCheckOutEvent);
            GameEntry.Event.Subscribe(BurgerUpgradeEvent.EventId, _OnBurgerUpgradeEvent);
            GameEntry.Event.Subscribe(TaskItemEvent.EventId, _OnTaskItemEvent);
            GameEntry.Event.Subscribe(SendToGuideSystemEvent.EventId, _OnSendToGuideSystemEvent);
        }

        /// <summary>
        ///     检测旧玩家 跳过引导
        /// </summary>
        private void _CheckOldPlayerData()
        {
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            // Level 0 or below means no progress, so nothing is granted.
            if (playerLevel <= 0) return;

            // Thresholds stack: a level-5 player gets the burger, level-3, task, ad and
            // workstation steps, but map, shop and achievement need level 6 or more.
            PassGuide(GuideStepEnum.BurgerLevelUp);
            PassGuide(GuideStepEnum.BurgerLevelUp_OpenForm);
            if (playerLevel > 2)
            {
                PassGuide(GuideStepEnum.PlayerLevelTo3);
                PassGuide(GuideStepEnum.PropertyLevelUp);
            }

            if (playerLevel > 3)
            {
                PassGuide(GuideStepEnum.PlayerToTask);
                PassGuide(GuideStepEnum.PlayerToTask_Done);
            }

            if (playerLevel > 4)
            {
                PassGuide(GuideStepEnum.PlayerToAd);
                PassGuide(GuideStepEnum.PlayerToAd_Done);
                PassGuide(GuideStepEnum.WorkStationOpen);
            }

            if (playerLevel > 5)
            {
                PassGuide(GuideStepEnum.PlayerToMap);
                PassGuide(GuideStepEnum.PlayerToShop);
                PassGuide(GuideStepEnum.PlayerToAchievement);
            }
        }

        private void _OnAdEarningEvent(object sender, GameEventArgs e)
        {
            // Any ad earning completes both ad steps; the guard stops repeat passes and repeat
            // step-done events.
            if (HasPassGuide(GuideStepEnum.PlayerToAd)) return;

            PassGuide(GuideStepEnum.PlayerToAd);
            PassGuide(GuideStepEnum.PlayerToAd_Done);
        }

        private void _OnTaskItemEvent(object sender, GameEventArgs e)
        {
            if (HasPassGuide(GuideStepEnum.PlayerToTask)) return;

            PassGuide(GuideStepEnum.PlayerToTask);
            PassGuide(GuideStepEnum.PlayerToTask_Done);
        }

        /// <summary>
        /// Routes UI notifications: open events create a hand for a pending step, close events
        /// remove it, and the last four cases pass their step directly.
        /// </summary>
        private void _OnSendToGuideSystemEvent(object sender, GameEventArgs e)
        {
            var eventArgs = e as SendToGuideSystemEvent;

            switch (eventArgs.Type)
            {
                case GuideEventType.PlayerCanLevelUP:
                    if (HasPassGuide(GuideStepEnum.PlayerLevelTo3)) return;
                    _CreateGuideHandFormUI(GuideStepEnum.PlayerLevelTo3, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_Level/Image_Button", new Vector3(0, 0));
                    break;
                case GuideEventType.BurgerFormOpen:
                    if (HasPassGuide(GuideStepEnum.BurgerLevelUp)) return;
                    var burgerForm = (UGuiForm) eventArgs.Data;
                    // The guard checks BurgerLevelUp, but the hand is keyed under
                    // BurgerLevelUp_OpenForm, the same key the close case removes and
                    // _OnBurgerUpgradeEvent passes.
                    _CreateGuideHandFormUI(GuideStepEnum.BurgerLevelUp_OpenForm, burgerForm.UIForm.SerialId, "Panel_Frame/Image_Button_Levelup/Button", new Vector3(0, -80));
                    break;
                case GuideEventType.BurgerFormClose:
                    if (HasPassGuide(GuideStepEnum.BurgerLevelUp)) return;
                    _DestroyGuideHand(GuideStepEnum.BurgerLevelUp_OpenForm);
                    break;
                case GuideEventType.TaskFormOpen:
                    if (HasPassGuide(GuideStepEnum.PlayerToTask)) return;
                    var taskForm = (UGuiForm) eventArgs.Data;
                    // With toNodeChild true, the hand is placed beside the task button under the
                    // button's own parent, using local coordinates.
                    _CreateGuideHandFormUI(GuideStepEnum.PlayerToTask_Done, taskForm.UIForm.SerialId, "Panel_TaskList/Viewport/Content/Item_Task(Clone)/Image_Button", new Vector3(0, 0), true);

                    break;
                case GuideEventType.TaskFormClose:
                    if (HasPassGuide(GuideStepEnum.PlayerToTask)) return;
                    _DestroyGuideHand(GuideStepEnum.PlayerToTask_Done);
                    break;

                case GuideEventType.AdFormOpen:
                    if (HasPassGuide(GuideStepEnum.PlayerToAd)) return;
                    var adForm = (UGuiForm) eventArgs.Data;
                    _CreateGuideHandFormUI(GuideStepEnum.PlayerToAd_Done, adForm.UIForm.SerialId, "Panel_Frame/Image_Button_AD/Button", new Vector3(0, -110), true);
                    break;
                case GuideEventType.AdFormClose:
                    if (HasPassGuide(GuideStepEnum.PlayerToAd)) return;
                    _DestroyGuideHand(GuideStepEnum.PlayerToAd_Done);
                    break;
                case GuideEventType.OpenWorkStation:
                    if (HasPassGuide(GuideStepEnum.WorkStationOpen)) return;
                    PassGuide(GuideStepEnum.WorkStationOpen);
                    break;
                case GuideEventType.MapFormOpen:
                    if (HasPassGuide(GuideStepEnum.PlayerToMap)) return;
                    PassGuide(GuideStepEnum.PlayerToMap);
                    break;
                case GuideEventType.ShopFormOpen:
                    if (HasPassGuide(GuideStepEnum.PlayerToShop)) return;
                    PassGuide(GuideStepEnum.PlayerToShop);
                    break;
                case GuideEventType.AchievementFormOpen:
                    if (HasPassGuide(GuideStepEnum.PlayerToAchievement)) return;
                    PassGuide(GuideStepEnum.PlayerToAchievement);
                    break;
                default:
                    // Any event type not listed here throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void _OnBurgerUpgradeEvent(object sender, GameEventArgs e)
        {
            // Upgrading a burger completes both burger steps at once, which also removes the hand
            // opened with the burger form.
            if (HasPassGuide(GuideStepEnum.BurgerLevelUp)) return;

            PassGuide(GuideStepEnum.BurgerLevelUp);
            PassGuide(GuideStepEnum.BurgerLevelUp_OpenForm);
        }

        private void _OnBurgerCheckOutEvent(object sender, GameEventArgs e)
        {
            // Example: after the reset, the first checkout points at workstation 0 for the burger
            // upgrade, and the third passes ClickConveyor.
            _CheckOutCount++;
            //处理工作台引导步骤进度
            if (!HasPassGuide(GuideStepEnum.ClickConveyor) && _CheckOutCount == 3)
                PassGuide(GuideStepEnum.ClickConveyor);

            if (!HasPassGuide(GuideStepEnum.BurgerLevelUp) && _CheckOutCount == 1)
                _CreateGuideHandFormWorkStation(GuideStepEnum.BurgerLevelUp, _procedureMain.GetGameForm().UIForm.SerialId, 0, new Vector3(-190, 150));
        }

        /// <summary>
        ///     检测等级升级可触发引导步骤
        /// </summary>
        public void _CheckLevelUp()
        {
            //如果未通过引导 玩家等级度过了3级(即上交了3个汉堡,情况1:玩家新建档,情况2:老玩家)
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();

            // Example: at level 4 with nothing passed, the task, boss, ad and workstation hands
            // are requested; at level 5 the ad steps are passed instead, and map, shop and
            // achievement hands are added.
            if (!HasPassGuide(GuideStepEnum.PlayerToTask) && playerLevel >= 3)
                //创建引导手指
                _CreateGuideHandFormUI(GuideStepEnum.PlayerToTask, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_ButtonGroup_L/Image_Button_Task", Vector3.zero);

            if (!HasPassGuide(GuideStepEnum.BossChallenge) && playerLevel > 1)
                _CreateGuideHandFormUI(GuideStepEnum.BossChallenge, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_ButtonGroup_TotalR/Image_Button_Boss", Vector3.zero);

            if (!HasPassGuide(GuideStepEnum.PlayerToAd))
            {
                if (playerLevel == 4)
                    _CreateGuideHandFormUI(GuideStepEnum.PlayerToAd, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_ButtonGroup_TotalR/Panel_ButtonGroup_R/Image_Button_Income",
                        Vector3.zero);
                else if (playerLevel > 4)
                {
                    // A player past level 4 who never used the ad button gets both ad steps
                    // completed automatically, and any pending ad hand is removed.
                    if (_GameObjects.ContainsKey(GuideStepEnum.PlayerToAd))
                        _DestroyGuideHand(GuideStepEnum.PlayerToAd);
                    PassGuide(GuideStepEnum.PlayerToAd);
                    PassGuide(GuideStepEnum.PlayerToAd_Done);
                }
            }


            if (!HasPassGuide(GuideStepEnum.WorkStationOpen) && playerLevel >= 4)
                _CreateGuideHandFormWorkStation(GuideStepEnum.WorkStationOpen, _procedureMain.GetGameForm().UIForm.SerialId, 1, new Vector3(190, 150));

            if (!HasPassGuide(GuideStepEnum.PlayerToMap) && playerLevel >= 5)
                _CreateGuideHandFormUI(GuideStepEnum.PlayerToMap, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_ButtonGroup_L/Image_Button_Scene", Vector3.zero);
            if (!HasPassGuide(GuideStepEnum.PlayerToShop) && playerLevel >= 5)
                _CreateGuideHandFormUI(GuideStepEnum.PlayerToShop, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_ButtonGroup_TotalR/Panel_ButtonGroup_R/Image_Button_Shop",
                    Vector3.zero);
            if (!HasPassGuide(GuideStepEnum.PlayerToAchievement) && playerLevel >= 5)
                _CreateGuideHandFormUI(GuideStepEnum.PlayerToAchievement, _procedureMain.GetGameForm().UIForm.SerialId, "Panel_Top_Data/Panel_ButtonGroup_L/Image_Button_Achieve", Vector3.zero);
        }

        /// <summary>
        ///     检测GameForm显示的引导条件
        /// </summary>
        public void _CheckGameFormShow()
        {
            //鼠标点击触发的引导步骤
            if (!HasPassGuide(GuideStepEnum.ClickConveyor))
            {
                //Param归零
                _CheckOutCount = 0;
                // Points at workstation 0 with no offset until three checkouts pass the step.
                _CreateGuideHandFormWorkStation(GuideStepEnum.ClickConveyor, _procedureMain.GetGameForm().UIForm.SerialId, 0, Vector3.zero);
            }

            // Level-based hands are checked again each time the game form shows.
            _CheckLevelUp();
        }

        /// <summary>
        ///     创建引导指示手 工作台位置
        /// </summary>
        /// <param name="stepEnum"></param>
        /// <param name="uiFormId">要创建在的UIForm ID</param>
        /// <param name="workStationId">要创建在已存在的工作台上节点ID</param>
        /// <param name="offset">节点的偏转量</param>
        private void _CreateGuideHandFormWorkStation(GuideStepEnum stepEnum, int uiFormId, int workStationId, Vector3 offset)
        {
            var gameform = GameEntry.UI.GetUIForm(uiFormId);
            var workStation = _procedureMain.GetGameBackground().GetWorkStation(workStationId);
            var canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
            // The offset is scaled by the canvas scale factor, so an offset given in design units
            // matches screen pixels.
            offset *= canvas.scaleFactor;

            // Viewport coordinates run 0 to 1, so multiplying by the canvas pixel size gives
            // pixels: 0.5, 0.25 on a 1080x1920 rect becomes 540, 480.
            var pos = Camera.main.WorldToViewportPoint(workStation.transform.position); //先转化到ViewPort坐标下
            pos.x = pos.x * canvas.pixelRect.width;
            pos.y = pos.y * canvas.pixelRect.height;
            GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("Guide_Hand"),
                new LoadAssetCallbacks((assetName, asset, duration, userData) =>
                {
                    // Loads complete asynchronously, so two requests for one step can both arrive;
                    // this check keeps only the first hand, and Add never meets a duplicate key.
                    if (_GameObjects.ContainsKey(stepEnum)) return;
                    var handPrefab = asset as GameObject;
                    var gameObject = Object.Instantiate(handPrefab);
                    gameObject.transform.SetParent(gameform.transform, false);
                    gameObject.transform.position = pos + offset;
                    _GameObjects.Add(stepEnum, gameObject);
                }));
        }

        /// <summary>
        ///     创建引导指示手 ui界面上的节点下
        /// </summary>
        private void _CreateGuideHandFormUI(GuideStepEnum stepEnum, int uiFormId, string nodeName, Vector3 offset, bool toNodeChild = false)
        {
            var uiForm = GameEntry.UI.GetUIForm(uiFormId);
            // The node is looked up now, before the asset loads, and its transform is read later
            // inside the callback.
            var node = uiForm.transform.Find(nodeName).GetComponent<RectTransform>();
            var canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
            GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("Guide_Hand"),
                new LoadAssetCallbacks((assetName, asset, duration, userData) =>
                {
                    if (_GameObjects.ContainsKey(stepEnum)) return;

                    var handPrefab = asset as GameObject;
                    var gameObject = Object.Instantiate(handPrefab);
                    if (toNodeChild)
                    {
                        gameObject.transform.SetParent(node.parent, false);
                        // Only x and y are set from the node's local position plus the offset; z
                        // keeps the prefab's value.
                        gameObject.transform.SetLocalPositionX(node.localPosition.x + offset.x);
                        gameObject.transform.SetLocalPositionY(node.localPosition.y + offset.y);
                    }
                    else
                    {
                        gameObject.transform.SetParent(uiForm.transform, false);
                        // Without toNodeChild, the hand sits under the form root at the node's
                        // world position plus the offset, which is not scaled here.
                        gameObject.transform.position = node.position + offset;
                    }

                    _GameObjects.Add(stepEnum, gameObject);
                }));
        }

        public void _DestroyGuideHand(GuideStepEnum stepEnum)
        {
            GameObject gameObject = null;
            // For a step with no hand, gameObject stays null, so the call does nothing.
            _GameObjects.TryGetValue(stepEnum, out gameObject);

            if (gameObject != null)
            {
                Object.Destroy(gameObject);
                _GameObjects.Remove(stepEnum);
            }
        }

        public bool HasPassGuide(GuideStepEnum stepEnum)
        {
            return GameEntry.PersistentData.GetBoolValue(string.Format(_GuideSaveKey, (int) stepEnum));
        }

        private void SetGuideState(GuideStepEnum stepEnum, bool hasPass)
        {
            GameEntry.PersistentData.SetBoolValue(string.Format(_GuideSaveKey, (int) stepEnum), hasPass);
        }


        public void PassGuide(GuideStepEnum stepEnum)
        {
            // Statistics are sent only on the first pass of a step; the flag write, hand removal
            // and step-done event happen on every call.
            if (!HasPassGuide(stepEnum))
            {
                var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkManager.Guide.status = (int) stepEnum;
                sdkManager.SendEvent(SDKStatisticsEventType.Guide);
            }

            SetGuideState(stepEnum, true);

            _DestroyGuideHand(stepEnum);

            //发送事件通知引导步骤完成
            var guideEventArgs = ReferencePool.Acquire<GuideSystemToGameEvent>();
            // Listeners get only the event type, not which step finished.
            guideEventArgs.Type = GuideEventType.SystemToGame_StepDone;
            GameEntry.Event.Fire(this, guideEventArgs);
        }
    }
}
