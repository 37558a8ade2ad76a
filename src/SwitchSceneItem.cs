/*
 * Drives one entry in a scene-selection list. SetData reads the scene's data-table row and saved
 * progress, then shows one of two views: a locked view with coin, diamond or ad unlock options
 * chosen by player level, or an unlocked view with workstation and star counts, three star-tier
 * treasure boxes and icons of the items already reached. Start wires the item, coin, diamond and
 * ad buttons once, and their handlers read mScene only when clicked, so they depend on SetData
 * having run. Unlock requests and box claims go out as pooled SceneItemEvents for other systems to
 * act on. Unlock plays the local unlock animation and switches to the fresh-unlock view, and ad
 * unlocks come back from the SDK manager through AdEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameFramework.Resource;
using System.Linq;
using GameFramework.Event;
using GameFramework;

namespace BurgerIdle
{
    /// <summary>
    /// Implements IAdSource so the ad button can pass this item to ShowRewardVideo and get the
    /// outcome back in AdEvent.
    /// </summary>
    public class SwitchSceneItem : MonoBehaviour, IAdSource
    {
        /// <summary>
        /// Left and right lock covers are shown together while the scene is locked; the right one
        /// also carries the "Panel_Unlock" tween that Unlock plays.
        /// </summary>
        [SerializeField]
        Image ImgLeftLocked;
        [SerializeField]
        Text SceneNameText;
        [SerializeField]
        Text StatusText;
        [SerializeField]
        Image ImgScene;
        [SerializeField]
        Image ImgCurMark;
        [SerializeField]
        Image ImgRightLocked;
        [SerializeField]
        Text TitleLevelText;
        [SerializeField]
        Text LevelText;
        /// <summary>
        /// The diamond, ad and coin unlock containers each hold a child Text for the cost or
        /// progress and a child Button that Start wires up.
        /// </summary>
        [SerializeField]
        Image DiamondUnlockCont;
        [SerializeField]
        Image AdUnlockCont;
        [SerializeField]
        Image CoinUnlockCont;
        [SerializeField]
        Button ItemButton;
        [SerializeField]
        Image ImgShading;
        [SerializeField]
        Image ImgLabelL;
        [SerializeField]
        Image ImgLabelR;
        [SerializeField]
        Text UnlockWSCountText;
        [SerializeField]
        Text StarCountText;
        /// <summary>
        /// The three box buttons sit inside a parent container that is hidden once a box is opened
        /// or claimed; the matching *BoxOpen object is shown in its place.
        /// </summary>
        [SerializeField]
        Button CopperBoxButton;
        [SerializeField]
        Button SilverBoxButton;
        [SerializeField]
        Button GoldenBoxButton;

        [SerializeField]
        GameObject CopperBoxOpen;
        [SerializeField]
        GameObject SilverBoxOpen;
        [SerializeField]
        GameObject GoldenBoxOpen;
        /// <summary>
        /// Scene 1 uses its own plate layout; every other scene shares PlateList, whose
        /// DOTweenAnimation components include the "Board_In" tween.
        /// </summary>
        [SerializeField]
        GameObject PlateList;
        [SerializeField]
        GameObject Scene1PlateList;

        /// <summary>
        /// Image slots for unlocked-item icons; the ones ending in 1, plus Vip2Image, belong to the
        /// scene 1 layout and the rest to the shared layout.
        /// </summary>
        [SerializeField]
        Image AdvBurgerImage1;
        [SerializeField]
        Image Vip1Image;
        [SerializeField]
        Image Vip2Image;
        [SerializeField]
        Image BossImage1;
        [SerializeField]
        Image AdvBurgerImage;
        [SerializeField]
        Image VipImage;
        [SerializeField]
        Image BossImage;

        /// <summary>
        /// Makes sure the item icons in SetupUnlockMode load only once per SetData, even though
        /// Unlock calls SetupUnlockMode again.
        /// </summary>
        private bool imgLoaded;

        /// <summary>
        /// Row of the scene this item currently shows; every button handler and AdEvent read it at
        /// the time they run.
        /// </summary>
        private DRScene mScene;

        public void SetData(int sceneId)
        {
            // Reset first so a reused item reloads icons for its new scene.
            imgLoaded = false;
            mScene = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRow(sceneId);

            StatusText.text = LocalizeFormatHelper.GetLocalizedString("Status");
            Color color;
            ColorUtility.TryParseHtmlString(mScene.ShadingColor, out color);
            ImgShading.color = color;
            ColorUtility.TryParseHtmlString(mScene.LabelColor, out color);
            ImgLabelL.color = color;
            ImgLabelR.color = color;
            // The background sprite loads asynchronously; the callback checks ImgScene because the
            // item may already be destroyed when loading finishes, and a destroyed Unity object
            // compares equal to null.
            GameEntry.Resource.LoadAsset(AssetUtility.GetUITextureAssets(mScene.BackgroundImage), typeof(Sprite), new LoadAssetCallbacks((string assetName, object asset, float duration, object userData) =>
            {
                if (ImgScene != null)
                {
                    ImgScene.sprite = asset as Sprite;
                }
            }));
            SceneNameText.text = LocalizeFormatHelper.GetLocalizedString(mScene.Name);

            int currentLevel = GameEntry.PersistentData.GetCurrentLevel();
            int playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            // The current-scene marker is independent of the lock state, so it can show on either
            // view.
            ImgCurMark.gameObject.SetActive(currentLevel == sceneId);
            bool needUnlock = true;
            // Scene 1 never asks the saved lock state; it always takes the unlocked branch.
            if (sceneId == 1)
            {
                needUnlock = false;
                // 1关默认已解锁
                ImgLeftLocked.gameObject.SetActive(false);
                ImgRightLocked.gameObject.SetActive(false);
            }
            else
            {
                needUnlock = GameEntry.PersistentData.GetLevelLockState(sceneId, true);
            }
            // Locked view: hide both plate layouts, show the lock covers, fill both level labels,
            // then turn on only the label and unlock options that match the player's level.
            if (needUnlock)
            {
                PlateList.SetActive(false);
                Scene1PlateList.SetActive(false);
                ImgLeftLocked.gameObject.SetActive(true);
                ImgRightLocked.gameObject.SetActive(true);
                string localized = LocalizeFormatHelper.GetLocalizedString("Level_Level");
                TitleLevelText.text = LocalizeFormatHelper.FormatValue(localized, mScene.Level);
                LevelText.text = LocalizeFormatHelper.FormatValue(localized, mScene.Level);
                TitleLevelText.gameObject.SetActive(false);
                LevelText.gameObject.SetActive(false);

                // Three tiers, tested from highest requirement down. Example with Level 10,
                // DiamondUnlockLevel 6 and AdUnlockLevel 8: player level 12 gets the coin option
                // only, 9 gets diamond plus ad, 7 gets diamond only, and 5 gets just the level
                // text.
                if (playerLevel >= mScene.Level)
                {
                    CoinUnlockCont.gameObject.SetActive(true);
                    DiamondUnlockCont.gameObject.SetActive(false);
                    AdUnlockCont.gameObject.SetActive(false);

                    TitleLevelText.gameObject.SetActive(true);
                    Text coinUnlockText = CoinUnlockCont.gameObject.GetComponentInChildren<Text>();
                    coinUnlockText.text = mScene.Price.CustomString();
                }
                else if (playerLevel >= mScene.DiamondUnlockLevel)
                {
                    TitleLevelText.gameObject.SetActive(true);
                    CoinUnlockCont.gameObject.SetActive(false);
                    DiamondUnlockCont.gameObject.SetActive(true);
                    Text diamondUnlockText = DiamondUnlockCont.gameObject.GetComponentInChildren<Text>();
                    int diamondCount = mScene.UnlockDiamondCount();
                    diamondUnlockText.text = string.Format("{0}", diamondCount);
                    if (playerLevel >= mScene.AdUnlockLevel)
                    {
                        AdUnlockCont.gameObject.SetActive(true);
                        Text adUnlockText = AdUnlockCont.gameObject.GetComponentInChildren<Text>();
                        int adNum = GameEntry.PersistentData.GetWatchUnlockAdCount(mScene.Id);
                        // Shows ads watched so far against the required count, e.g. "1/3".
                        adUnlockText.text = string.Format("{0}/{1}", adNum, mScene.AdUnlockTimes);
                    }
                    else
                    {
                        AdUnlockCont.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Below every threshold no unlock option is offered; only LevelText tells the
                    // player the required level.
                    LevelText.gameObject.SetActive(true);
                    CoinUnlockCont.gameObject.SetActive(false);
                    DiamondUnlockCont.gameObject.SetActive(false);
                    AdUnlockCont.gameObject.SetActive(false);
                }
            }
            else
            {
                ImgLeftLocked.gameObject.SetActive(false);
                ImgRightLocked.gameObject.SetActive(false);
                // For an already unlocked scene the plate list's tweens are switched off, so the
                // board-in animation used by Unlock does not run here.
                DOTweenAnimation[] tweenAnims = PlateList.GetComponents<DOTweenAnimation>();
                foreach (var item in tweenAnims)
                {
                    item.isActive = false;
                }
                // 处理解锁状态下的盒子显示
                SetupUnlockMode(true);
            }

            // SetData can be called more than once on the same item, so old handlers are removed
            // first; otherwise every click would fire one extra reward event per earlier call.
            GoldenBoxButton.onClick.RemoveAllListeners();
            SilverBoxButton.onClick.RemoveAllListeners();
            CopperBoxButton.onClick.RemoveAllListeners();
            // Each box handler hides the closed-box container, shows the open box, then fires
            // GetReward with the scene id and the treasure row matching that scene and tier. The
            // handler itself does not record the claim; SetupUnlockMode later reads it back
            // through GotBoxReward.
            GoldenBoxButton.onClick.AddListener(() =>
            {
                GoldenBoxButton.transform.parent.gameObject.SetActive(false);
                GoldenBoxOpen.SetActive(true);

                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);

                // The event object comes from the framework's ReferencePool rather than being
                // created new.
                SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                se.EventType = SceneItemEvent.SceneItemEventType.GetReward;
                DRTreasure treasure = GameEntry.DataTable.GetDataTable<DRTreasure>().GetDataRow(p => p.SceneId == mScene.Id && p.TreasureType == TreasureType.Golden);
                se.EventData = new ObjectPair(mScene.Id, treasure);
                GameEntry.Event.Fire(GoldenBoxButton.gameObject, se);
            });
            SilverBoxButton.onClick.AddListener(() =>
            {
                SilverBoxButton.transform.parent.gameObject.SetActive(false);
                SilverBoxOpen.SetActive(true);

                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);

                SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                se.EventType = SceneItemEvent.SceneItemEventType.GetReward;
                DRTreasure treasure = GameEntry.DataTable.GetDataTable<DRTreasure>().GetDataRow(p => p.SceneId == mScene.Id && p.TreasureType == TreasureType.Silver);
                se.EventData = new ObjectPair(mScene.Id, treasure);
                GameEntry.Event.Fire(SilverBoxButton.gameObject, se);
            });
            CopperBoxButton.onClick.AddListener(() =>
            {
                CopperBoxButton.transform.parent.gameObject.SetActive(false);
                CopperBoxOpen.SetActive(true);

                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);

                SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                se.EventType = SceneItemEvent.SceneItemEventType.GetReward;
                DRTreasure treasure = GameEntry.DataTable.GetDataTable<DRTreasure>().GetDataRow(p => p.SceneId == mScene.Id && p.TreasureType == TreasureType.Copper);
                se.EventData = new ObjectPair(mScene.Id, treasure);
                GameEntry.Event.Fire(CopperBoxButton.gameObject, se);
            });
        }

        /// <summary>
        /// Counts workstations 0 to 5 of this scene, stopping at the first locked one. If stations
        /// 0 and 1 are unlocked, 2 is locked and 3 is unlocked, the result is 2. The result is
        /// always between 0 and 6.
        /// </summary>
        private int UnlockWorkStationCount()
        {
            int count = 0;
            for (int i = 0; i < 6; i++)
            {
                if (GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id))
                {
                    ++count;
                }
                else
                {
                    break;
                }
            }
            return count;
        }

        /// <summary>
        /// With init true, builds the unlocked view from saved stars and box claims. With false,
        /// shows the just-unlocked state of "1/6", "1/23" and every box closed and disabled. Either
        /// way it then picks the plate layout and, once per SetData, loads the icons of reached
        /// items.
        /// </summary>
        private void SetupUnlockMode(bool init)
        {
            if (init)
            {
                int starCount = Global.StarCount(mScene.Id);
                UnlockWSCountText.text = string.Format("{0}/6", UnlockWorkStationCount());
                StarCountText.text = string.Format("{0}/23", starCount);
                const int starCountForCopperBox = 7;
                const int starCountForSilverBox = 15;
                const int starCountForGoldenBox = 23;
                // Star thresholds are cumulative. For example, with 16 stars the copper and silver
                // boxes are claimable and the golden box stays closed and disabled; with 23 stars
                // all three can be claimed.
                if (starCount >= starCountForGoldenBox)
                {
                    // For each reachable box: if its reward was already claimed, the button is
                    // disabled, the open box is shown and the container hidden. Otherwise its
                    // rotation tween plays by id so the box draws attention.
                    bool gotReward = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Golden, mScene.Id);
                    GoldenBoxButton.interactable = !gotReward;
                    if (!gotReward)
                    {
                        var tweenAnim = GoldenBoxButton.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Treasure_RotateL3");
                        tweenAnim.DOPlayById("Treasure_RotateL3");
                    }
                    GoldenBoxOpen.SetActive(gotReward);
                    GoldenBoxButton.transform.parent.gameObject.SetActive(!gotReward);

                    gotReward = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Silver, mScene.Id);
                    if (!gotReward)
                    {
                        var tweenAnim = SilverBoxButton.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Treasure_RotateL2");
                        tweenAnim.DOPlayById("Treasure_RotateL2");
                    }
                    SilverBoxButton.interactable = !gotReward;
                    SilverBoxOpen.SetActive(gotReward);
                    SilverBoxButton.transform.parent.gameObject.SetActive(!gotReward);

                    gotReward = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Copper, mScene.Id);
                    if (!gotReward)
                    {
                        var tweenAnim = CopperBoxButton.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Treasure_RotateL");
                        tweenAnim.DOPlayById("Treasure_RotateL");
                    }
                    CopperBoxButton.interactable = !gotReward;
                    CopperBoxOpen.SetActive(gotReward);
                    CopperBoxButton.transform.parent.gameObject.SetActive(!gotReward);

                }
                else if (starCount >= starCountForSilverBox)
                {

                    // Below 23 stars the golden box stays disabled and closed, its container shown.
                    GoldenBoxButton.interactable = false;
                    GoldenBoxOpen.SetActive(false);
                    GoldenBoxButton.transform.parent.gameObject.SetActive(true);
                    bool gotReward = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Silver, mScene.Id);
                    if (!gotReward)
                    {
                        var tweenAnim = SilverBoxButton.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Treasure_RotateL2");
                        tweenAnim.DOPlayById("Treasure_RotateL2");
                    }
                    SilverBoxButton.interactable = !gotReward;
                    SilverBoxOpen.SetActive(gotReward);
                    SilverBoxButton.transform.parent.gameObject.SetActive(!gotReward);

                    gotReward = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Copper, mScene.Id);
                    if (!gotReward)
                    {
                        var tweenAnim = CopperBoxButton.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Treasure_RotateL");
                        tweenAnim.DOPlayById("Treasure_RotateL");
                    }
                    CopperBoxButton.interactable = !gotReward;
                    CopperBoxOpen.SetActive(gotReward);
                    CopperBoxButton.transform.parent.gameObject.SetActive(!gotReward);
                }
                else if (starCount >= starCountForCopperBox)
                {
                    GoldenBoxButton.interactable = false;
                    GoldenBoxOpen.SetActive(false);
                    GoldenBoxButton.transform.parent.gameObject.SetActive(true);
                    SilverBoxButton.interactable = false;
                    SilverBoxOpen.SetActive(false);
                    SilverBoxButton.transform.parent.gameObject.SetActive(true);

                    bool gotReward = GameEntry.PersistentData.GotBoxReward((int)TreasureType.Copper, mScene.Id);
                    if (!gotReward)
                    {
                        var tweenAnim = CopperBoxButton.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Treasure_RotateL");
                        tweenAnim.DOPlayById("Treasure_RotateL");
                    }
                    CopperBoxButton.interactable = !gotReward;
                    CopperBoxOpen.SetActive(gotReward);
                    CopperBoxButton.transform.parent.gameObject.SetActive(!gotReward);
                }
                else
                {
                    // Under 7 stars every box is disabled and closed, its container shown.
                    CopperBoxButton.interactable = false;
                    CopperBoxOpen.SetActive(false);
                    CopperBoxButton.transform.parent.gameObject.SetActive(true);
                    SilverBoxButton.interactable = false;
                    SilverBoxOpen.SetActive(false);
                    SilverBoxButton.transform.parent.gameObject.SetActive(true);
                    GoldenBoxButton.interactable = false;
                    GoldenBoxOpen.SetActive(false);
                    GoldenBoxButton.transform.parent.gameObject.SetActive(true);
                }
            }
            else
            {
                UnlockWSCountText.text = string.Format("1/6");
                StarCountText.text = string.Format("1/23");
                CopperBoxButton.interactable = false;
                CopperBoxOpen.SetActive(false);
                CopperBoxButton.transform.parent.gameObject.SetActive(true);
                SilverBoxButton.interactable = false;
                SilverBoxOpen.SetActive(false);
                SilverBoxButton.transform.parent.gameObject.SetActive(true);
                GoldenBoxButton.interactable = false;
                GoldenBoxOpen.SetActive(false);
                GoldenBoxButton.transform.parent.gameObject.SetActive(true);
            }

            // Scene 1 shows its own plate layout and the others show the shared one; the same
            // choice is made again in the icon slots below.
            if (mScene.Id == 1)
            {
                Scene1PlateList.SetActive(true);
                PlateList.SetActive(false);
            }
            else
            {
                PlateList.SetActive(true);
                Scene1PlateList.SetActive(false);
            }
            // 展示已经解锁的物品
            if (!imgLoaded)
            {
                imgLoaded = true;
                // Walks this scene's map rows. Type 1 is an adv burger, type 2 is a VIP, and any
                // other type is treated as a boss; a row gets an image slot only if the saved
                // progress says it has been reached.
                var items = GameEntry.DataTable.GetDataTable<DRMap>().GetDataRows(p => p.SceneId == mScene.Id);
                int index = 0;
                foreach (var item in items)
                {
                    Image showImg = null;
                    if (item.Type == 1)
                    {
                        bool shown = GameEntry.PersistentData.AdvBurgerShown(item.RefId);
                        if (shown)
                        {
                            showImg = mScene.Id == 1 ? AdvBurgerImage1 : AdvBurgerImage;
                        }
                    }
                    else if (item.Type == 2)
                    {
                        bool shown = GameEntry.PersistentData.VipShown(item.RefId);
                        if (shown)
                        {
                            // In scene 1 the first reached VIP fills Vip1Image and every later one
                            // fills Vip2Image; index counts only reached VIPs. Other scenes have a
                            // single VipImage slot.
                            if (mScene.Id == 1)
                            {
                                if (index == 0)
                                {
                                    showImg = Vip1Image;

                                }
                                else
                                {
                                    showImg = Vip2Image;
                                }
                                index += 1;
                            }
                            else
                            {
                                showImg = VipImage;
                            }
                        }
                    }
                    else
                    {
                        // A boss row counts as reached when the previous boss id saved for this
                        // scene is at least the row's RefId; e.g. saved id 3 shows rows with RefId
                        // 1 to 3.
                        var bossId = GameEntry.PersistentData.GetPrevBossId(mScene.Id);
                        if (bossId >= item.RefId)
                        {
                            showImg = mScene.Id == 1 ? BossImage1 : BossImage;
                        }
                    }
                    if (showImg != null)
                    {
                        // The target Image is passed as userData and cast back in the callback,
                        // which again checks for a destroyed image before assigning the sprite.
                        GameEntry.Resource.LoadAsset(AssetUtility.GetUITextureAssets(item.Icon), typeof(Sprite), new LoadAssetCallbacks((string assetName, object asset, float duration, object displayImg) =>
                            {
                                var img = (Image)displayImg;
                                if (img != null)
                                {
                                    img.sprite = (Sprite)asset;
                                }
                            }), showImg);
                    }
                }
            }
        }

        /// <summary>
        /// Passing true enables the item button only if the scene is unlocked; passing false always
        /// disables it.
        /// </summary>
        public void SetItemButtonClickable(bool clickable)
        {
            if (clickable)
            {
                ItemButton.interactable = !GameEntry.PersistentData.GetLevelLockState(mScene.Id, true);
            }
            else
            {
                ItemButton.interactable = clickable;
            }
        }
        // Start is called before the first frame update
        void Start()
        {
            // Start runs once, so these handlers are wired once per item. They read mScene when
            // clicked, which keeps them valid after later SetData calls.
            ItemButton.onClick.RemoveAllListeners();
            ItemButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);

                // Switching scenes only happens once SetData has run and the scene is unlocked;
                // otherwise the click just plays the tap sound.
                if (mScene != null && !GameEntry.PersistentData.GetLevelLockState(mScene.Id, true))
                {
                    SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                    se.EventType = SceneItemEvent.SceneItemEventType.SwitchScene;
                    se.EventData = mScene.Id;
                    GameEntry.Event.Fire(this, se);
                }
            });
            // Passing true includes inactive children, which is needed because the unlock
            // containers are often hidden when Start runs.
            Button unlockByCoinButton = CoinUnlockCont.gameObject.GetComponentInChildren<Button>(true);
            unlockByCoinButton.onClick.RemoveAllListeners();
            unlockByCoinButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);
                BigInteger coinCount = GameEntry.PersistentData.GetCoinCount();
                // Only the balance is compared here. The UnlockByCoins event carries the scene id
                // and price so its listeners can deduct the coins, and Unlock then updates this
                // item's view right away.
                if (coinCount >= mScene.Price)
                {
                    // 通知Coin系统去扣钱
                    SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                    se.EventType = SceneItemEvent.SceneItemEventType.UnlockByCoins;
                    se.EventData = new ObjectPair(mScene.Id, mScene.Price);
                    GameEntry.Event.Fire(this, se);
                    Unlock();
                }
                else
                {
                    // When coins are short, nothing is fired and a tip form opens with the
                    // "Tips_NotEnoughCoins" key.
                    UIExtension.OpenUIForm(GameEntry.UI, UIFormId.TipMessageForm, "Tips_NotEnoughCoins");
                }

            });
            Button unlockByDiamondButton = DiamondUnlockCont.gameObject.GetComponentInChildren<Button>(true);
            unlockByDiamondButton.onClick.RemoveAllListeners();
            unlockByDiamondButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);

                int diamondCount = GameEntry.PersistentData.GetDiamondCount();
                // Same flow as the coin button, using the diamond cost from the scene row and the
                // UnlockByDiamond event.
                int needCostDiamond = mScene.UnlockDiamondCount();
                if (diamondCount >= needCostDiamond)
                {
                    // 通知Coin系统去扣钱
                    SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                    se.EventType = SceneItemEvent.SceneItemEventType.UnlockByDiamond;
                    se.EventData = new ObjectPair(mScene.Id, needCostDiamond);
                    GameEntry.Event.Fire(this, se);
                    Unlock();
                }
                else
                {
                    //提示钻石
                    UIExtension.OpenUIForm(GameEntry.UI, UIFormId.TipMessageForm, "Tips_NotEnoughDiamonds");
                }
            });
            Button unlockByAdButton = AdUnlockCont.gameObject.GetComponentInChildren<Button>(true);
            unlockByAdButton.onClick.RemoveAllListeners();
            unlockByAdButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);

                // Once the required number of ads is reached, further clicks do nothing. Otherwise
                // a reward video is requested, and the result arrives later in AdEvent.
                int count = GameEntry.PersistentData.GetWatchUnlockAdCount(mScene.Id);
                if (count >= mScene.AdUnlockTimes)
                {
                    return;
                }
                NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkManager.ShowRewardVideo(this, AdType.UnlockScene);
            });
        }

        // Update is called once per frame
        void Update()
        {

        }
        private void ClearDynamicGameObjects()
        {

        }
        private void OnDestroy()
        {
            if (gameObject.activeSelf)
            {
                ClearDynamicGameObjects();
            }
        }

        /// <summary>
        /// Acts only on a played ad of type UnlockScene. It raises the saved watch count by one,
        /// updates the label, and reports a reward-ad statistic tagged "sceneUnlock" with the
        /// player's level.
        /// </summary>
        public void AdEvent(bool played, AdType adType)
        {
            if (played && adType == AdType.UnlockScene)
            {
                var adCount = GameEntry.PersistentData.GetWatchUnlockAdCount(mScene.Id);
                Text adUnlockText = AdUnlockCont.gameObject.GetComponentInChildren<Text>();
                adUnlockText.text = string.Format("{0}/{1}", adCount + 1, mScene.AdUnlockTimes);
                GameEntry.PersistentData.SetWatchUnlockAdCount(adCount + 1, mScene.Id);

                var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkManager.RAdSource.source = "sceneUnlock";
                sdkManager.RAdSource.level = GameEntry.PersistentData.GetPlayerLevel();
                sdkManager.SendEvent(SDKStatisticsEventType.RewardAd);

                // Reaching the required count unlocks the scene at no cost. Example: AdUnlockTimes
                // 3 and a saved count of 2 becomes 3, which fires UnlockByAd with cost 0 and calls
                // Unlock.
                if ((adCount + 1) >= mScene.AdUnlockTimes)
                {
                    // 提前解锁
                    SceneItemEvent se = ReferencePool.Acquire<SceneItemEvent>();
                    se.EventType = SceneItemEvent.SceneItemEventType.UnlockByAd;
                    se.EventData = new ObjectPair(mScene.Id, 0);
                    GameEntry.Event.Fire(this, se);
                    // 解锁
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Makes the item selectable, then plays the unlock animation and switches to the
        /// fresh-unlock view. The persisted unlock state is not changed here.
        /// </summary>
        public void Unlock()
        {
            ItemButton.interactable = true;
            var tweenAnim = ImgRightLocked.gameObject.GetComponent<DOTweenAnimation>();
            // The completion callback is attached before the tween is played, so that when
            // "Panel_Unlock" finishes, the plate list's "Board_In" animation follows.
            tweenAnim.tween.OnComplete(() =>
            {
                var tweenAnims = PlateList.GetComponents<DOTweenAnimation>();
                var boardIn = tweenAnims.FirstOrDefault(p => p.id == "Board_In");
                boardIn.DOPlayById("Board_In");
            });
            tweenAnim.DOPlayById("Panel_Unlock");
            // 切换2种模式
            SetupUnlockMode(false);
        }


    }
}
