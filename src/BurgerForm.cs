/*
 * Shows one burger's detail panel (name, level, star progress, selling price, making time,
 * ingredient list) and lets the player spend coins to raise the burger's level. OnOpen takes a
 * burger row and a workstation index from userData, wires the close, previous/next and level-up
 * buttons, then calls UpdateUI(true), which creates the ingredient items and starts an
 * asynchronous load of the burger image. Later refreshes go through UpdateUI(false) on each
 * BurgerOutEvent, or UpdateUI(false, true) after a successful upgrade, and both reuse the
 * ingredient items by position. An upgrade writes coins and level to persistent data, fires
 * events, and runs the star and ingredient unlock visuals from delayed coroutines. OnClose
 * restores the text templates, rewinds animations, destroys the ingredient items and burger image,
 * and unsubscribes.
 */
using System.Linq;
using DG.Tweening;
using GameFramework;
using GameFramework.Resource;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Events;
using GameFramework.Event;
using System;

namespace BurgerIdle
{
    /// <summary>
    /// UI form whose serialized fields are assigned in the Unity Inspector; the runtime state below
    /// tracks the shown burger, its loaded image and its ingredient items.
    /// </summary>
    public class BurgerForm : UGuiForm
    {
        [SerializeField]
        private Text BurgerNameText;
        [SerializeField]
        private Image BurgerLockedImage;
        [SerializeField]
        private Slider LevelSlider;
        [SerializeField]
        private Text LevelText;
        [SerializeField]
        private Text PriceText;
        [SerializeField]
        private Text TimeText;
        [SerializeField]
        private Transform ResourceListPanel;
        [SerializeField]
        private Button CloseButton;
        [SerializeField]
        private GameObject MatItem;
        [SerializeField]
        private Image LevelButtonCont;
        [SerializeField]
        private Button ButtonLevelUp;
        [SerializeField]
        private Button DisabledButton;
        [SerializeField]
        private Image MaxPanel;
        [SerializeField]
        private Image BurgerCont;
        [SerializeField]
        private Image DisableButtonCont;
        [SerializeField]
        private Button NoCoinButton;

        /// <summary>
        /// Widgets for the preview of the next level: the next star, the next price and the next
        /// making time, each paired with an arrow image.
        /// </summary>
        [SerializeField]
        private Image LevelCurrStarImage;
        [SerializeField]
        private Image LevelNextStarImage;
        [SerializeField]
        private Text LevelNextRemainText;
        [SerializeField]
        private Text LevelNextPriceText;
        [SerializeField]
        private Image LevelNextPriceArrowImage;
        [SerializeField]
        private Text LevelNextCDText;
        [SerializeField]
        private Image LevelNextCDArrowImage;
        [SerializeField]
        private Text LevelNextInfoText;

        /// <summary>
        /// Indexed by star position; UnlockMat receives the ingredient counter after its increment,
        /// so the first listed ingredient uses index 1 in both arrays.
        /// </summary>
        [SerializeField]
        private Sprite[] BurgerStarEnableImages;
        [SerializeField]
        private Sprite[] BurgerStarDisableImages;

        /// <summary>
        /// Star index stored by the previous UpdateUI call while the burger is unlocked; comparing
        /// it with the new index tells whether the last change crossed a star.
        /// </summary>
        private int _LevelCurrStar;

        /// <summary>
        /// Set in UpdateUI before the ingredient loop reads it to choose between the delayed unlock
        /// animation and an immediate update.
        /// </summary>
        private bool _PlayAnimation = false;

        [SerializeField]
        private Button PrevBurgerButton;
        [SerializeField]
        private Button NextBurgerButton;
        /// <summary>
        /// Id of the prefab row whose image is currently instantiated; UpdateUI skips reloading
        /// when the chosen row has this id, and OnOpen resets it to 0 so the first refresh always
        /// loads.
        /// </summary>
        private int prevDynBurgerPrefabId;
        private DRBurger mBurger;
        private bool burgerUnlocked;
        /// <summary>
        /// Authored text of LevelText, read at open and used as a format template; OnClose writes
        /// it back so the next open reads the template again rather than a formatted value.
        /// </summary>
        private string levelFormat;
        /// <summary>
        /// Ingredient items in the order of the burger's materials with Level above 0; non-init
        /// refreshes address them by that position.
        /// </summary>
        private List<GameObject> materials;
        private string unlockBurgerLevelFormat;
        private Text disableButtonText;

        /// <summary>
        /// Burger image instances under BurgerCont; DestroyDynamicBurger empties it before each new
        /// load and on close.
        /// </summary>
        private ArrayList dynamicBurgerList;

        /// <summary>
        /// Moves by one with the previous/next buttons so the unlock check follows the shown
        /// burger.
        /// </summary>
        private int workStationIndex;

        public BurgerForm() { }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Global flag raised here and lowered in OnClose.
            Global.BurgerFormOpened = true;
            this.materials = null;
            this.prevDynBurgerPrefabId = 0;
            this.dynamicBurgerList = new ArrayList(4);
            this.levelFormat = this.LevelText.text;
            // userData must be a Pair of burger row and workstation index; any other object makes
            // this cast throw.
            Pair<DRBurger, int> pair = (Pair<DRBurger, int>)userData;
            this.mBurger = pair.First;
            this.workStationIndex = pair.Second;
            this.burgerUnlocked = GameEntry.PersistentData.WorkStationIsUnlock(this.workStationIndex, GameEntry.PersistentData.GetCurrentLevel());


            // The guide event carrying this form is fired only when the Shadow_In tween completes,
            // not when OnOpen returns.
            var animation = GetComponent<DOTweenAnimation>();
            animation.DOPlayById("Shadow_In");
            animation.tween.OnComplete(() =>
            {
                SendToGuideSystemEvent et = ReferencePool.Acquire<SendToGuideSystemEvent>();
                et.Type = GuideEventType.BurgerFormOpen;
                et.Data = this;
                GameEntry.Event.Fire(this, et);
            });

            // Listeners are cleared first so that opening the same form instance again does not
            // stack a second close handler.
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                SendToGuideSystemEvent et = ReferencePool.Acquire<SendToGuideSystemEvent>();
                et.Type = GuideEventType.BurgerFormClose;
                GameEntry.Event.Fire(this, et);
                GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap);
                // Close runs from the completion callback of the Shadow_Out tween, so the form
                // stays open until that tween finishes; Frame_Out is played on a child animation.
                var closeAnimation = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_Out");
                closeAnimation.tween.OnComplete(() =>
                {
                    this.Close();
                });

                var frameOut = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_Out");
                frameOut.DOPlayById("Frame_Out");
            });

            // The disabled button's authored text is kept as the format for the required player
            // level, and OnClose restores it.
            this.disableButtonText = this.DisabledButton.GetComponentInChildren<Text>();
            this.unlockBurgerLevelFormat = this.disableButtonText.text;
            // Paired with the Unsubscribe in OnClose; each BurgerOutEvent refreshes the panel
            // through UpdateUI(false).
            GameEntry.Event.Subscribe(BurgerOutEvent.EventId, this.OnCoinLevelChanged);

            SetTitleAndNavigationButton();

            // isInit is true, so ingredient items are created and the level-up handler is wired.
            UpdateUI(true);

            // Until the level-up guide is passed, Next stays hidden; the first level-up click
            // shows it again.
            var passedLevelUpGuide = GuideInstance.Instance.HasPassGuide(GuideStepEnum.BurgerLevelUp);
            if (!passedLevelUpGuide)
            {
                NextBurgerButton.gameObject.SetActive(false);
            }

            this.PrevBurgerButton.onClick.RemoveAllListeners();
            this.PrevBurgerButton.onClick.AddListener(() =>
            {
                // The button is only active when a previous burger exists
                // (SetTitleAndNavigationButton), so the index steps together with the burger.
                var b = this.mBurger.PreviousBurger();
                this.workStationIndex--;
                ChangeBurger(b);
            });

            this.NextBurgerButton.onClick.RemoveAllListeners();
            this.NextBurgerButton.onClick.AddListener(() =>
            {
                var b = this.mBurger.NextBurger();
                this.workStationIndex++;
                ChangeBurger(b);
            });
        }

        /// <summary>
        /// Switches the panel to another burger; a null row does nothing. Ingredient items are
        /// destroyed and the list cleared before UpdateUI(true), because that call appends new
        /// items and later refreshes index the list by position.
        /// </summary>
        private void ChangeBurger(DRBurger burger)
        {
            if (burger != null)
            {
                this.mBurger = burger;
                this.DestroyDynamicBurger();
                this.burgerUnlocked = GameEntry.PersistentData.WorkStationIsUnlock(this.workStationIndex, GameEntry.PersistentData.GetCurrentLevel());

                SetTitleAndNavigationButton();
                foreach (var m in this.materials)
                {
                    Destroy(m);
                }
                this.materials.Clear();
                this.UpdateUI(true);
            }
        }

        /// <summary>
        /// Sets the localized title and shows each arrow only when a neighbouring burger exists.
        /// </summary>
        private void SetTitleAndNavigationButton()
        {
            this.BurgerNameText.text = LocalizeFormatHelper.GetLocalizedString(mBurger.Name);
            this.PrevBurgerButton.gameObject.SetActive(this.mBurger.PreviousBurger() != null);
            this.NextBurgerButton.gameObject.SetActive(this.mBurger.NextBurger() != null);
        }

        /// <summary>
        /// Upgrades (delay true) wait in a coroutine before loading and always fire
        /// BurgerUpgradeEvent; otherwise the load starts now and isInit decides whether the event
        /// fires.
        /// </summary>
        private void LoadBurgerImage(DRBurgerPrefab pb, bool delay, bool isInit)
        {
            if (delay)
            {
                StartCoroutine(LoadBurgerImageCo(pb));
            }
            else
            {
                LoadBurgerImg(pb, isInit);
            }
        }

        /// <summary>
        /// The current image is destroyed before the load is requested, so the container is empty
        /// until the callback instantiates the new prefab under BurgerCont.
        /// </summary>
        private void LoadBurgerImg(DRBurgerPrefab pb, bool isInit)
        {
            DestroyDynamicBurger();

            GameEntry.Resource.LoadAsset(AssetUtility.GetUIBurgerAssets(pb.Prefab), new LoadAssetCallbacks(
                (assetName, asset, duration, userData) =>
                {
                    GameObject bo = asset as GameObject;
                    // The load is asynchronous and the form may have been closed, torn down or
                    // switched to another burger by the time the callback runs.
                    if (BurgerCont != null && gameObject.activeSelf && pb.BurgerId == mBurger.Id)
                    {
                        GameObject bi = Instantiate(bo, BurgerCont.transform);
                        dynamicBurgerList.Add(bi);
                        // Recorded so the next UpdateUI does not reload the same prefab.
                        prevDynBurgerPrefabId = pb.Id;

                        // Only loads after the first display announce the upgrade.
                        if (!isInit)
                        {

                            var b = ReferencePool.Acquire<BurgerUpgradeEvent>();
                            b.BurgerId = mBurger.Id;
                            GameEntry.Event.Fire(this, b);
                        }
                    }
                }));
        }

        /// <summary>
        /// Waits 0.8 s, the same delay MatZoomInCo uses, so the new image and the ingredient unlock
        /// appear together.
        /// </summary>
        private IEnumerator LoadBurgerImageCo(DRBurgerPrefab pb)
        {
            yield return new WaitForSeconds(0.8f);
            // A burger switched to meanwhile keeps its own image.
            if (pb.BurgerId == mBurger.Id)
            {
                LoadBurgerImg(pb, false);
            }
        }

        /// <summary>
        /// Refreshes every widget from persistent data for the current burger. isInit creates the
        /// ingredient items and wires the level-up button; buttonClicked marks the refresh right
        /// after an upgrade, which delays image and star changes; both false is the event refresh
        /// that only rewrites values.
        /// </summary>
        private void UpdateUI(bool isInit, bool buttonClicked = false)
        {
            int burgerLevel = GameEntry.PersistentData.GetBurgerLevel(mBurger.Id);
            List<DRMaterail> mats = mBurger.GetInnerMaterials();
            if (burgerUnlocked)
            {
                if (isInit || buttonClicked)
                {
                    DRBurgerPrefab pb = null;
                    // Picks the prefab row with the highest Level not above the burger level; rows
                    // at levels 1, 10 and 25 with burger level 12 give the level-10 row. With no
                    // such row no image is loaded.
                    var dataRows = GameEntry.DataTable.GetDataTable<DRBurgerPrefab>().GetDataRows(p => p.BurgerId == mBurger.Id).OrderByDescending(p => p.Level);
                    foreach (var item in dataRows)
                    {
                        if (item.Level <= burgerLevel)
                        {
                            pb = item;
                            break;
                        }
                    }
                    if (pb != null)
                    {
                        if (this.prevDynBurgerPrefabId != pb.Id)
                        {
                            LoadBurgerImage(pb, buttonClicked, isInit);
                        }
                    }
                }
            }

            var starLevels = new int[mats.Count];
            // Stays 0 when no material level has been reached.
            int currentStarIndex = 0;
            // starLevels is filled only from the top index down to the first star whose level the burger
            // has reached, then the loop breaks. Only starLevels[currentStarIndex] and higher entries are
            // valid; lower entries stay 0.
            for (int i = mats.Count - 1; i >= 0; i--)
            {
                starLevels[i] = mats[i].Level;
                if (mats[i].Level <= burgerLevel)
                {
                    currentStarIndex = i;
                    break;
                }
            }
            if (burgerUnlocked)
            {
                // The animation flag is raised only when a stored star index exists and differs
                // from the new one, so a refresh that stays on the same star does not animate.
                if (_LevelCurrStar != -1 && _LevelCurrStar != currentStarIndex)
                {
                    _PlayAnimation = true;
                }
                else
                {
                    _PlayAnimation = false;
                }
                _LevelCurrStar = currentStarIndex;
                // After a click the sprite is left for ChangeStarImageCo, which swaps it after its
                // delay.
                if (!buttonClicked)
                {
                    LevelCurrStarImage.sprite = BurgerStarEnableImages[currentStarIndex];
                }
                LevelCurrStarImage.gameObject.SetActive(true);
            }
            else
            {
                LevelCurrStarImage.gameObject.SetActive(false);
            }

            // At or above max level the bar is full, the next making time is hidden and the max
            // panel replaces the upgrade controls.
            if (burgerLevel >= mBurger.MaxLevel)
            {
                if (buttonClicked)
                {
                    PlaySound(Constant.Sound.MakingTimeChanged);
                }
                LevelSlider.value = 1f;
                LevelText.text = LocalizeFormatHelper.FormatValue(levelFormat, burgerLevel);
                TimeText.text = string.Format("{0:F1}s", mBurger.GetMakingTimeByBurgerLevel(burgerLevel));
                LevelNextCDText.gameObject.SetActive(false);
                LevelNextCDArrowImage.gameObject.SetActive(false);
                LevelNextInfoText.text = LocalizeFormatHelper.GetLocalizedString("Burger_Max");
                Color c;
                // A parse failure leaves c at its default value, which is then applied.
                ColorUtility.TryParseHtmlString("#ac5320", out c);
                LevelNextInfoText.color = c;

                MaxPanel.gameObject.SetActive(true);
                DisableButtonCont.gameObject.SetActive(false);
                BurgerLockedImage.gameObject.SetActive(false);
                // After a click ChangeStarImageCo hides the next star once its delay ends.
                if (!buttonClicked)
                {
                    LevelNextStarImage.gameObject.SetActive(false);
                }
            }
            else
            {
                // Only reached below max level, so a star index beyond the current one is assumed
                // to exist in starLevels. When the level is at or past the last star's level,
                // currentStarIndex is the last index and starLevels[currentStarIndex + 1] is out of range.
                LevelNextInfoText.text = LocalizeFormatHelper.FormatValue(LocalizeFormatHelper.GetLocalizedString("Star_Rank"), starLevels[currentStarIndex + 1]);
                LevelNextInfoText.color = Color.black;
                LevelNextStarImage.gameObject.SetActive(true);
                MaxPanel.gameObject.SetActive(false);
                LevelText.text = LocalizeFormatHelper.FormatValue(levelFormat, burgerLevel);

                if (currentStarIndex >= 0)
                {
                    int nextStarLevel = starLevels[currentStarIndex + 1];
                    // Progress toward the next star. Example: starLevels = {1, 10, 25} at level 12 gives
                    // (12 - 10) / (25 - 10) ≈ 0.13. Equal neighbouring star levels would divide by
                    // zero in integer arithmetic before the float cast applies.
                    LevelSlider.value = (float)(burgerLevel - starLevels[currentStarIndex]) / (nextStarLevel - starLevels[currentStarIndex]);
                    // True when the click has just reached the current star's level, as a level
                    // that reaches a star lands on that star's index.
                    if (buttonClicked && burgerLevel - starLevels[currentStarIndex] == 0)
                    {
                        PlaySound(Constant.Sound.MakingTimeChanged);
                        // The upgrade highlight is found by child name on the slider's parent.
                        var upImg = LevelSlider.transform.parent.Find("Image_Upgrade").gameObject;
                        var animation = upImg.GetComponent<DOTweenAnimation>();
                        animation.DORestartById("Upgrade_ColorChange");
                    }
                }
                TimeText.text = string.Format("{0:F1}s", mBurger.GetMakingTimeByBurgerLevel(burgerLevel));
                // When the next level does not change the making time, the arrow and the next-time
                // text are hidden.
                var diffCD = mBurger.GetMakingTimeByBurgerLevel(burgerLevel + 1) - mBurger.GetMakingTimeByBurgerLevel(burgerLevel);
                if (diffCD == 0)
                {
                    LevelNextCDText.gameObject.SetActive(false);
                    LevelNextCDArrowImage.gameObject.SetActive(false);
                }
                else
                {
                    LevelNextCDText.gameObject.SetActive(true);
                    LevelNextCDArrowImage.gameObject.SetActive(true);
                    LevelNextCDText.text = string.Format("{0:F1}s", mBurger.GetMakingTimeByBurgerLevel(burgerLevel + 1));
                }
                if (burgerUnlocked)
                {
                    BurgerLockedImage.gameObject.SetActive(false);
                    var text = ButtonLevelUp.GetComponentInChildren<Text>();
                    // UpgradeCost[L - 1] is the price of going from level L to L + 1, so level 1
                    // reads index 0.
                    text.text = this.mBurger.UpgradeCost[burgerLevel - 1].CustomString();

                    var ncText = this.NoCoinButton.GetComponentInChildren<Text>();
                    ncText.text = text.text;

                    // These locals are captured by the click handler, which reloads them on each
                    // click because level and coins change after the handler is wired.
                    int preLevel = GameEntry.PersistentData.GetBurgerLevel(mBurger.Id);
                    BigInteger coins = GameEntry.PersistentData.GetCoinCount();
                    BigInteger cost = mBurger.UpgradeCost[preLevel - 1];
                    // The handler is wired only on init; it captures this call's mats, and
                    // ChangeBurger's UpdateUI(true) wires a fresh one for the new burger.
                    if (isInit)
                    {
                        ButtonLevelUp.onClick.RemoveAllListeners();
                        ButtonLevelUp.onClick.AddListener(() =>
                        {

                            GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap);

                            preLevel = GameEntry.PersistentData.GetBurgerLevel(mBurger.Id);
                            coins = GameEntry.PersistentData.GetCoinCount();
                            cost = mBurger.UpgradeCost[preLevel - 1];


                            var passedLevelUpGuide = GuideInstance.Instance.HasPassGuide(GuideStepEnum.BurgerLevelUp);
                            if (!passedLevelUpGuide)
                            {
                                NextBurgerButton.gameObject.SetActive(true);
                            }

                            // Equal coins and cost are enough; the cost is subtracted before the
                            // new level is written.
                            if (cost <= coins)
                            {
                                GameEntry.PersistentData.SetCoinCount(coins - cost);
                                int level = preLevel + 1;
                                bool needChangeImage = false;
                                // A star is gained when any material unlocks exactly at the new
                                // level.
                                foreach (var m in mats)
                                {
                                    if (m.Level == level)
                                    {
                                        needChangeImage = true;
                                    }
                                }
                                if (needChangeImage)
                                {
                                    var ee = ReferencePool.Acquire<CommonEvent>();
                                    ee.EventType = CommonEventType.GotNewStar;
                                    GameEntry.Event.Fire(this, ee);
                                    var anim = LevelNextStarImage.gameObject.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Star_Zoom");
                                    anim.DORestartById("Star_Zoom");
                                    StartCoroutine(ChangeStarImageCo(level));
                                }
                                // Level is clamped to the max, and the max event fires whenever
                                // the new level reaches it.
                                if (level >= mBurger.MaxLevel)
                                {
                                    level = mBurger.MaxLevel;
                                    var ec = ReferencePool.Acquire<CommonEvent>();
                                    ec.EventType = CommonEventType.BurgerReachMaxLevel;
                                    GameEntry.Event.Fire(this, ec);
                                }

                                // Saved before UpdateUI because UpdateUI reads the level back from
                                // persistent data.
                                GameEntry.PersistentData.SetBurgerLevel(mBurger.Id, level);

                                var ed = ReferencePool.Acquire<CommonEvent>();
                                ed.EventType = CommonEventType.CoinsSpent;
                                GameEntry.Event.Fire(this, ed);
                                // Passing buttonClicked delays the image reload, the current star
                                // swap and the ingredient unlock animation.
                                UpdateUI(false, true);
                                PlayPriceLevelUpAnim();

                                var e = ReferencePool.Acquire<BurgerUpgradeEvent>();
                                e.BurgerId = this.mBurger.Id;
                                GameEntry.Event.Fire(this, e);

                                // Fills the SDK manager's level-up record with the new level,
                                // burger id and player level, then sends the BurgerLevelUp
                                // statistics event.
                                NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                                sdkManager.BurgerLevelupObj.level = level;
                                sdkManager.BurgerLevelupObj.type = this.mBurger.Id;
                                sdkManager.BurgerLevelupObj.playerlevel = GameEntry.PersistentData.GetPlayerLevel();
                                sdkManager.SendEvent(SDKStatisticsEventType.BurgerLevelUp);
                            }
                            else
                            {
                                // When coins fall short the click swaps to the no-coin button and
                                // changes nothing else.
                                this.DisableButtonCont.gameObject.SetActive(true);
                                this.MaxPanel.gameObject.SetActive(false);
                                this.DisabledButton.gameObject.SetActive(false);
                                this.NoCoinButton.gameObject.SetActive(true);
                            }
                        });
                    }
                    // Sets the starting button state from affordability at refresh time.
                    if (cost <= coins)
                    {
                        DisableButtonCont.gameObject.SetActive(false);
                        MaxPanel.gameObject.SetActive(false);
                    }
                    else
                    {
                        this.DisableButtonCont.gameObject.SetActive(true);
                        this.MaxPanel.gameObject.SetActive(false);
                        this.DisabledButton.gameObject.SetActive(false);
                        this.NoCoinButton.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // A locked workstation shows the lock, level 0, an empty bar and the required
                    // player level on the disabled button.
                    this.DisableButtonCont.gameObject.SetActive(true);
                    this.BurgerLockedImage.gameObject.SetActive(true);
                    this.DisabledButton.gameObject.SetActive(true);
                    this.NoCoinButton.gameObject.SetActive(false);
                    LevelText.text = LocalizeFormatHelper.FormatValue(levelFormat, 0);
                    this.LevelSlider.value = 0;
                    this.disableButtonText.text = LocalizeFormatHelper.FormatValue(unlockBurgerLevelFormat, mBurger.NeedPlayerLevel);
                }
            }

            // Sums the prices of the ingredients the burger has reached and updates each
            // ingredient item; materials with Level 0 or below are neither shown nor summed.
            BigInteger ingredientPrice = new BigInteger(0);
            int pos = 0;
            foreach (DRMaterail item in mats)
            {
                if (item.Level <= 0)
                {
                    continue;
                }
                GameObject mi;
                // On init each item is created and added to materials; otherwise the item at the
                // same position is reused, which needs the same order and the same filter as at
                // init.
                if (isInit)
                {
                    mi = Instantiate(MatItem, this.ResourceListPanel.transform);
                    if (this.materials == null)
                    {
                        this.materials = new List<GameObject>(mats.Count);
                    }
                    Image imgMat = mi.transform.Find("Image_adds_background/Image_Materail").GetComponent<Image>();

                    // The sprite arrives asynchronously and is assigned only if the image still
                    // exists when the callback runs.
                    ItemResourceHelper.SharedInstance().LoadResource(item.Id, (sprite) =>
                    {
                        if (imgMat != null)
                        {
                            imgMat.sprite = sprite;
                        }
                    });

                    this.materials.Add(mi);
                }
                else
                {
                    mi = this.materials[pos];
                }
                pos++;

                bool isLock = (item.Level > burgerLevel);
                var starItem = mi.transform.Find("Image_star_lock").GetComponent<Image>();
                // Animates only an ingredient whose lock star is still shown but is now unlocked,
                // after a click that moved to a new star; every other item is updated at once.
                if (starItem.gameObject.activeSelf && buttonClicked && _PlayAnimation && !isLock)
                {
                    StartCoroutine(MatZoomInCo(mi, item, isLock, pos));
                }
                else
                {
                    UnlockMat(mi, item, isLock, pos);
                }

                if (item.Level <= burgerLevel)
                {
                    ingredientPrice += item.Price;
                }
            }
            // Price is indexed by level minus 1; at level 3 with unlocked ingredients worth 5, the
            // price is Price[2] + 5.
            var burgerPrice = mBurger.Price[burgerLevel - 1] + ingredientPrice;
            PriceText.text = burgerPrice.CustomString();
            if (burgerLevel >= mBurger.MaxLevel)
            {
                LevelNextPriceText.gameObject.SetActive(false);
                LevelNextPriceArrowImage.gameObject.SetActive(false);
            }
            else
            {
                // Swaps the base price for the next level's and keeps the current ingredient
                // total: Price {10, 15, 22} at level 2 with ingredients worth 5 gives 20 now and
                // 20 + 22 - 15 = 27 next.
                var burgerNextPrice = burgerPrice + mBurger.Price[burgerLevel] - mBurger.Price[burgerLevel - 1];
                LevelNextPriceText.text = burgerNextPrice.CustomString();
                LevelNextPriceText.gameObject.SetActive(true);
                LevelNextPriceArrowImage.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Applies lock state to one ingredient item: mask, enabled or disabled star sprite for
        /// starIndex, localized name, "+price" text, and light text when locked or dark and green
        /// text when unlocked.
        /// </summary>
        private void UnlockMat(GameObject mi, DRMaterail item, bool isLock, int starIndex)
        {
            var starEnabledImg = mi.transform.Find("Image_star").GetComponent<Image>();
            var starDisabledImg = mi.transform.Find("Image_star_lock").GetComponent<Image>();
            var mask = mi.transform.Find("Image_adds_background/Image_locked");
            var matTitle = mi.transform.Find("Text_Name").GetComponent<Text>();
            matTitle.text = LocalizeFormatHelper.GetLocalizedString(item.Name);
            var matValue = mi.transform.Find("Text_Value").GetComponent<Text>();
            matValue.text = "+" + new BigInteger(item.Price.ToString()).CustomString();
            mask.gameObject.SetActive(isLock);
            starEnabledImg.sprite = BurgerStarEnableImages[starIndex];
            starDisabledImg.sprite = BurgerStarDisableImages[starIndex];
            starEnabledImg.gameObject.SetActive(!isLock);
            starDisabledImg.gameObject.SetActive(isLock);
            Color grayColor = new Color(0.16f, 0.16f, 0.16f);
            Color whiteColor = new Color(0.89f, 0.89f, 0.89f);
            matTitle.color = isLock ? whiteColor : grayColor;
            matValue.color = isLock ? whiteColor : new Color(0.5137255f, 0.8392158f, 0.1960784f);
        }
        /// <summary>
        /// After the same 0.8 s delay as the image load, applies the unlocked state, plays the
        /// sound and the item's Unlock animation, and restarts the flash found by name under
        /// BurgerCont.
        /// </summary>
        private IEnumerator MatZoomInCo(GameObject mi, DRMaterail item, bool isLock, int starIndex)
        {
            yield return new WaitForSeconds(0.8f);
            UnlockMat(mi, item, isLock, starIndex);
            PlaySound(Constant.Sound.MaterialUnlock);
            var anims = mi.GetComponents<DOTweenAnimation>();
            var anim = anims.FirstOrDefault(p => p.id == "Unlock");
            anim.DORestartById("Unlock");
            var flash = BurgerCont.transform.Find("Image_Flash");
            var flashIn = flash.gameObject.GetComponent<DOTweenAnimation>();
            flashIn.DORestartById("Flash_In");
        }

        /// <summary>
        /// After 0.9 s hides the next star if max level is reached, finds the current star index
        /// with the same top-down search as UpdateUI, sets its sprite and rewinds both star images'
        /// animations, including the Star_Zoom started on click.
        /// </summary>
        private IEnumerator ChangeStarImageCo(int level)
        {
            yield return new WaitForSeconds(0.9f);

            if (level >= mBurger.MaxLevel)
            {
                LevelNextStarImage.gameObject.SetActive(false);
            }
            int starIndex = 0;
            List<DRMaterail> mats = this.mBurger.GetInnerMaterials();
            for (int i = mats.Count - 1; i >= 0; i--)
            {
                if (mats[i].Level <= level)
                {
                    starIndex = i;
                    break;
                }
            }
            LevelCurrStarImage.sprite = BurgerStarEnableImages[starIndex];
            var anims = LevelNextStarImage.gameObject.GetComponents<DOTweenAnimation>();
            foreach (var a in anims)
            {
                a.DORewind();
            }
            anims = LevelCurrStarImage.gameObject.GetComponents<DOTweenAnimation>();
            foreach (var a in anims)
            {
                a.DORewind();
            }
        }

        private void PlayPriceLevelUpAnim()
        {
            var animation = PriceText.GetComponent<DOTweenAnimation>();
            animation.DORestartById("Level_Up");
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        /// <summary>
        /// Destroys every loaded burger image and empties the list so the next load starts from an
        /// empty container.
        /// </summary>
        private void DestroyDynamicBurger()
        {
            foreach (GameObject bi in this.dynamicBurgerList)
            {
                Destroy(bi);
            }
            this.dynamicBurgerList.Clear();
        }

        /// <summary>
        /// Event data is ignored; the panel is recomputed from persistent data.
        /// </summary>
        private void OnCoinLevelChanged(object sender, GameEventArgs e)
        {
            UpdateUI(false);
        }

        /// <summary>
        /// Restoring both text templates lets the next OnOpen read the formats again. Every child
        /// of the ingredient panel is destroyed, and OnOpen resets the materials list to null.
        /// </summary>
        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            Global.BurgerFormOpened = false;
            this.disableButtonText.text = this.unlockBurgerLevelFormat;
            LevelText.text = this.levelFormat;
            var animations = GetComponentsInChildren<DOTweenAnimation>();
            foreach (var anim in animations)
            {
                anim.DORewind();
            }

            for (int i = 0; i < ResourceListPanel.transform.childCount; i++)
            {
                var it = ResourceListPanel.transform.GetChild(i);
                Destroy(it.gameObject);
            }

            var e = ReferencePool.Acquire<CommonEvent>();
            e.EventType = CommonEventType.BurgerFormClosed;
            GameEntry.Event.Fire(this, e);
            GameEntry.Event.Unsubscribe(BurgerOutEvent.EventId, this.OnCoinLevelChanged);
            this.DestroyDynamicBurger();
        }
    }
}
