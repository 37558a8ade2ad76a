/*
 * Runs the scene map for as long as the form is open. OnOpen loads the card prefab asynchronously,
 * makes one card per DRScene row under Content, and subscribes to SceneItemEvent. OnClose
 * unsubscribes and destroys those cards. In between, every request a card raises goes through
 * OnSceneItemEvent, which changes PersistentData, fires CommonEvents so other views refresh, and
 * reports unlocks and treasure rewards to the SDK manager.
 */
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// Scene map: one SwitchSceneItem card per scene row. The cards check prices and animate
    /// themselves; this form does what their SceneItemEvents ask: it takes the price, saves the
    /// unlock or the opened treasure box, pays the treasure, and hands a scene switch to
    /// ProcedureMain through CommonEvent SwitchScene.
    /// </summary>
    public class SwitchSceneForm : UGuiForm
    {
        /// <summary>
        /// Parent of the instantiated cards.
        /// </summary>
        [SerializeField]
        private Transform Content;

        [SerializeField]
        private Button CloseButton;

        /// <summary>
        /// Cards made by the load callback; OnClose destroys them and empties the list, so each
        /// open starts with none.
        /// </summary>
        private readonly List<GameObject> items = new List<GameObject>();

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // A reused form instance would otherwise gain one more close handler on every open.
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                Close();
            });

            // The cards are made inside the load callback, so they can appear after OnOpen has
            // already returned.
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets("SwitchSceneItem"), typeof(GameObject), new LoadAssetCallbacks((assetName, asset, duration, data) =>
            {
                foreach (DRScene scene in GameEntry.DataTable.GetDataTable<DRScene>().GetAllDataRows())
                {
                    GameObject item = Instantiate((GameObject)asset, Content);
                    // Named by scene, so each card has a path of its own.
                    item.name = Utility.Text.Format("Scene{0}", scene.Id);
                    item.GetComponent<SwitchSceneItem>().SetData(scene.Id);
                    items.Add(item);
                }
            }));
            // Subscribed on each open and unsubscribed in OnClose, so an open form has exactly one
            // handler.
            GameEntry.Event.Subscribe(SceneItemEvent.EventId, OnSceneItemEvent);

            FireCommonEvent(CommonEventType.SwitchFormShown);
            SendToGuideSystemEvent guideEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
            guideEvent.Type = GuideEventType.MapFormOpen;
            GameEntry.Event.Fire(this, guideEvent);
        }

        protected override void OnClose(object userData)
        {
            // Unsubscribing first keeps card events from reaching a form that is tearing down.
            GameEntry.Event.Unsubscribe(SceneItemEvent.EventId, OnSceneItemEvent);
            foreach (GameObject item in items)
            {
                Destroy(item);
            }
            items.Clear();
            base.OnClose(userData);
        }

        private void OnSceneItemEvent(object sender, GameEventArgs e)
        {
            SceneItemEvent se = (SceneItemEvent)e;
            // A switch request forwards the card's EventData unchanged as the CommonEvent's
            // ExtraData, so the ObjectPair cast below is only for the other event types.
            if (se.EventType == SceneItemEvent.SceneItemEventType.SwitchScene)
            {
                FireCommonEvent(CommonEventType.SwitchScene, se.EventData);
                Close();
                return;
            }

            // For the other types First is the scene id and Second depends on the type: a
            // BigInteger coin price, an int diamond price or a DRTreasure; an ad unlock does not
            // read it.
            ObjectPair pair = (ObjectPair)se.EventData;
            int sceneId = (int)pair.First;
            switch (se.EventType)
            {
                case SceneItemEvent.SceneItemEventType.UnlockByCoins:
                    // The price is subtracted from the saved count, e.g. 1000 coins and a price of
                    // 400 leave 600, and then the scene is saved as unlocked.
                    GameEntry.PersistentData.SetCoinCount(GameEntry.PersistentData.GetCoinCount() - (BigInteger)pair.Second);
                    GameEntry.PersistentData.SetLevelLockState(sceneId, false);
                    FireCommonEvent(CommonEventType.CoinsSpent);
                    SendSceneUnlock(sceneId, "coin");
                    break;
                case SceneItemEvent.SceneItemEventType.UnlockByDiamond:
                    GameEntry.PersistentData.SetDiamondCount(GameEntry.PersistentData.GetDiamondCount() - (int)pair.Second);
                    GameEntry.PersistentData.SetLevelLockState(sceneId, false);
                    FireCommonEvent(CommonEventType.DiamondChanged);
                    SendSceneUnlock(sceneId, "diamond");
                    break;
                case SceneItemEvent.SceneItemEventType.UnlockByAd:
                    // An ad unlock costs nothing, so only the lock state changes and no currency
                    // event is fired.
                    GameEntry.PersistentData.SetLevelLockState(sceneId, false);
                    SendSceneUnlock(sceneId, "ad");
                    break;
                case SceneItemEvent.SceneItemEventType.GetReward:
                    DRTreasure treasure = (DRTreasure)pair.Second;
                    PayTreasure(treasure);
                    // The box is saved as opened by treasure type and scene id after its reward
                    // has been paid.
                    GameEntry.PersistentData.SetBoxReward((int)treasure.TreasureType, sceneId);
                    FireCommonEvent(CommonEventType.GotTreasureReward);
                    // The TreasureReward fields are filled before SendEvent so the event carries
                    // this scene, this treasure type and the current player level.
                    NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                    sdkManager.TreasureReward.sceneId = sceneId;
                    sdkManager.TreasureReward.treasureType = (int)treasure.TreasureType;
                    sdkManager.TreasureReward.playerlevel = GameEntry.PersistentData.GetPlayerLevel();
                    sdkManager.SendEvent(SDKStatisticsEventType.TreasureReward);
                    break;
            }
        }

        /// <summary>
        /// Reports an unlock; method is "coin", "diamond" or "ad", and level is read after the
        /// unlock has been saved.
        /// </summary>
        private void SendSceneUnlock(int sceneId, string method)
        {
            NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
            sdkManager.SceneUnlock.level = GameEntry.PersistentData.GetPlayerLevel();
            sdkManager.SceneUnlock.scene = sceneId;
            sdkManager.SceneUnlock.method = method;
            sdkManager.SendEvent(SDKStatisticsEventType.SceneUnlock);
        }

        /// <summary>
        /// Coins and diamonds add the treasure's value; a props treasure names a ChallengeItem row
        /// and adds one of that item.
        /// </summary>
        private void PayTreasure(DRTreasure treasure)
        {
            switch (treasure.RewardType)
            {
                case RewardType.Coin:
                    // Coin rewards go through BigInteger, e.g. 600 coins plus a RewardValue of 50
                    // give 650.
                    GameEntry.PersistentData.SetCoinCount(GameEntry.PersistentData.GetCoinCount() + (BigInteger)treasure.RewardValue);
                    // CoinsSpent is fired for a gain as well; it is the event that makes the coin
                    // count be shown again.
                    FireCommonEvent(CommonEventType.CoinsSpent);
                    break;
                case RewardType.Diamond:
                    GameEntry.PersistentData.SetDiamondCount(GameEntry.PersistentData.GetDiamondCount() + treasure.RewardValue);
                    FireCommonEvent(CommonEventType.DiamondChanged);
                    break;
                case RewardType.Props:
                    // Here RewardValue is the id of a DRChallengeItem row, not an amount; the
                    // count of that row's Type always grows by one.
                    DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(treasure.RewardValue);
                    GameEntry.PersistentData.SetPropertyCount(item.Type, GameEntry.PersistentData.GetPropertyCount(item.Type) + 1);
                    break;
            }
        }
    }
}
