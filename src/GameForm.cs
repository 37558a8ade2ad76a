/*
 * Runs the main game screen: it shows coins, diamonds and player level, sells the three per-scene
 * upgrades (burger price, conveyor speed, customers), and drives the timed right-side ad bonus,
 * earning-multiplier countdowns and the boss challenge overlay. OnOpen caches the DRParam table,
 * subscribes five event handlers, calls Init to wire buttons and draw every panel, and sets up the
 * boss cooldown; OnClose unsubscribes the same five handlers. Upgrade clicks persist the new level
 * and spent coins through GameEntry.PersistentData first, then redraw from the DRPriceUpgrade,
 * DRSpeedUpgrade and DRCustomerUpgrade rows for the current scene. OnUpdate counts toward the next
 * ad offer using adTime and adTimeCnt, while StartChallenge and EndChallenge swap the normal
 * panels for the boss panel behind door animations.
 */
#region

using System;
using System.Globalization;
using System.Collections;
using System.Linq;
using System.Numerics;
using DG.Tweening;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace BurgerIdle
{
    /// <summary>
    /// 游戏主界面。
    /// </summary>
    public class GameForm : PxLayoutForm, IAdSource
    {
        /// <summary>
        /// Top frame whose "TopFrame_In" tween plays when the form opens and replays after a rewind
        /// in Clear.
        /// </summary>
        [SerializeField]
        private Image ImgTopPanel;

        /// <summary>
        /// Player-level progress bar. Its parent also holds an "Image_Button" child that
        /// UpdateScoreCoinsUI shows in place of the bar once the score reaches the next level
        /// target; Init wires that button to perform the level-up.
        /// </summary>
        [SerializeField]
        private Slider levelSlider;

        /// <summary>
        /// Coin total display. UpdateCoinsCo animates it from startCoinCnt toward the stored count,
        /// and its child Image gets the coin zoom animation only when coins went up.
        /// </summary>
        [SerializeField]
        private Text coinCntText;

        /// <summary>
        /// Diamond total display; AddDiamondCo animates it, and its child Image zooms only on a
        /// gain.
        /// </summary>
        [SerializeField]
        private Text diamondText;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private Text BurgerPriceFactorText;

        [SerializeField]
        private Text GoldenBurgerFactorText;

        /// <summary>
        /// Progress within the current burger-price tier, taken from UpgradePercentage; 1 marks the
        /// maximum. Its "Image_Upgrade" child plays "Color_In" when a bought level lands on
        /// percentage 0.
        /// </summary>
        [SerializeField]
        private Slider GoldenFactorSlider;

        [SerializeField]
        private Text PriceUpgradePriceText;

        [SerializeField]
        private Button PriceUpgradeButton;

        /// <summary>
        /// Localization key for the golden-burger percentage text. InitBurgerButton assigns it and
        /// UpdateBurgerButton reads it, which is why Init calls the Init method before the matching
        /// Update method.
        /// </summary>
        private String upgradeGoldenFormat;

        [SerializeField]
        private Text SpeedFactorText;

        [SerializeField]
        private Text SpacingFactorText;

        [SerializeField]
        private Text SpeedUpgradePriceText;

        [SerializeField]
        private Button SpeedUpgradeButton;

        /// <summary>
        /// Progress within the current speed tier, driven the same way as GoldenFactorSlider but
        /// from DRSpeedUpgrade.
        /// </summary>
        [SerializeField]
        private Slider SpacingSlider;

        /// <summary>
        /// Localization key for the spacing text, assigned in InitSpeedButton before
        /// UpdateSpeedButton uses it.
        /// </summary>
        private String upgradeSpacingFormat;

        [SerializeField]
        private Text CustomerFrequencyText;

        /// <summary>
        /// Localization key for the customer-frequency text, assigned in InitCustomerButton.
        /// </summary>
        private String customerFrequencyFormat;

        [SerializeField]
        private Text MaxCustomerText;

        /// <summary>
        /// Localization key for the seat-count text, also assigned in InitCustomerButton.
        /// </summary>
        private String maxCustomerFormat;

        [SerializeField]
        private Text CustomerUpgradePrice;

        /// <summary>
        /// Progress within the current customer tier, from DRCustomerUpgrade.UpgradePercentage.
        /// </summary>
        [SerializeField]
        private Slider CustomerUpgradeSlider;

        [SerializeField]
        private Button CustomerButton;

        /// <summary>
        /// Container of the right-side ad offer. OnUpdate only offers a new ad while it is
        /// inactive, and its children carry the "BonusAD_In" and "BonusAD_Out" tweens.
        /// </summary>
        [SerializeField]
        private Image RightAdCont;

        [SerializeField]
        private Button RightAdButton;

        /// <summary>
        /// Drains from 1 to 0 over rightAdDuration seconds while rightAdTicking is set; at 0.5 the
        /// bonus image changes color and at 0 the offer slides out.
        /// </summary>
        [SerializeField]
        private Image RightAdProgress;

        /// <summary>
        /// Only one of this image and ImgVipBonus is active per offer; ShowRightAdButton picks
        /// which and records the choice in vipBonus.
        /// </summary>
        [SerializeField]
        private Image ImgBurgerBonus;

        [SerializeField]
        private Image ImgVipBonus;

        [SerializeField]
        private Button SwitchSceneButton;

        [SerializeField]
        private Button ShopButton;

        /// <summary>
        /// Badge shown while the persisted lobby flag is set; UpdateLobbyManagerPanel also sets
        /// BurgerUtility.LobbyFactor then.
        /// </summary>
        [SerializeField]
        private Image ImgLobbyManager;

        /// <summary>
        /// Badge shown while the persisted duty flag is set.
        /// </summary>
        [SerializeField]
        private Image ImgDutyManager;

        /// <summary>
        /// Earning-multiplier badge, active only while a purchased or ad-based boost is running;
        /// EarningCounterDown plays its "earning2x_Out" tween when the countdown ends.
        /// </summary>
        [SerializeField]
        private Image ImgEarningCont;

        [SerializeField]
        private Slider EarningSlider;

        [SerializeField]
        private Text EarningFacText;

        [SerializeField]
        private Text EarningText;

        [SerializeField]
        private Button SettingButton;

        [SerializeField]
        private Text UpgradePriceText;

        [SerializeField]
        private Text UpgradeSpeedText;

        [SerializeField]
        private Text UpgradeCustomerText;

        [SerializeField]
        private Button TaskButton;

        [SerializeField]
        private Button AdEarningButton;

        /// <summary>
        /// Task hint marker; other code queries and toggles it through TaskTipShown and
        /// SwitchTaskTip.
        /// </summary>
        [SerializeField]
        private Image TaskTip;

        /// <summary>
        /// Containers for the three upgrade buttons. Their parents also hold "Panel_Max" and
        /// "Close_Image/Image_lock/Text", which several methods look up by path, so those child
        /// names must stay in sync with the prefab.
        /// </summary>
        [SerializeField]
        private Image PriceButtonCont;

        [SerializeField]
        private Image SpeedButtonCont;

        [SerializeField]
        private Image CustomerButtonCont;

        [SerializeField]
        private Text PriceLevelText;

        [SerializeField]
        private Text SpeedLevelText;

        [SerializeField]
        private Text CustomerLevelText;

        [SerializeField]
        private Button PauseButton;

        /// <summary>
        /// Remaining boss-fight time; OnBossChallengeEvent resets it to 1 on TimeInit and eases it
        /// toward remaining/total on each tick.
        /// </summary>
        [SerializeField]
        private Slider BossTimeSlider;

        [SerializeField]
        private Text BossTimeText;

        /// <summary>
        /// Remaining boss value as a fraction of CurChallenge.Target; StartChallenge resets it to
        /// 1.
        /// </summary>
        [SerializeField]
        private Slider BossValueSlider;

        [SerializeField]
        private Text BossNameText;
        
        [SerializeField]
        private Text BossValueText;

        /// <summary>
        /// The four property buttons each use up one stored unit of their property and start its
        /// cooldown coroutine.
        /// </summary>
        [SerializeField]
        private Button QuickMakingButton;

        [SerializeField]
        private Button GoldBurgerButton;

        [SerializeField]
        private Button VIPBurgerButton;

        [SerializeField]
        private Button SpeedUpButton;

        /// <summary>
        /// Each property has three panels that are kept mutually exclusive: Tool while units are
        /// left, None when the count is 0, and CD while its cooldown runs.
        /// </summary>
        [SerializeField]
        private GameObject QMToolPanel;

        [SerializeField]
        private GameObject QMCDPanel;

        [SerializeField]
        private GameObject QMNonePanel;

        [SerializeField]
        private GameObject GBToolPanel;

        [SerializeField]
        private GameObject GBCDPanel;

        [SerializeField]
        private GameObject GBNonePanel;

        [SerializeField]
        private GameObject VBToolPanel;

        [SerializeField]
        private GameObject VBCDPanel;

        [SerializeField]
        private GameObject VBNonePanel;

        [SerializeField]
        private GameObject SUToolPanel;

        [SerializeField]
        private GameObject SUCDPanel;

        [SerializeField]
        private GameObject SUNonePanel;

        /// <summary>
        /// Cooldown fill and seconds label for the quick-making property; the GB, VB and SU pairs
        /// below work the same way for their properties.
        /// </summary>
        [SerializeField]
        private Image QMCDProgress;

        [SerializeField]
        private Text QMCDProgressText;

        [SerializeField]
        private Image GBCDProgress;

        [SerializeField]
        private Text GBCDProgressText;

        [SerializeField]
        private Image VBCDProgress;

        [SerializeField]
        private Text VBCDProgressText;

        [SerializeField]
        private Image SUCDProgress;

        [SerializeField]
        private Text SUCDProgressText;

        /// <summary>
        /// Seconds counted toward showing the next ad offer; OnUpdate only adds to it while adTime
        /// is non-zero.
        /// </summary>
        private float adTimeCnt;
        /// <summary>
        /// Randomized delay in seconds before the next ad offer. A value of 0 means nothing is
        /// scheduled, which is what lets OnUpdate call PrepareRightAd again.
        /// </summary>
        private int adTime;
        /// <summary>
        /// The player level must be strictly above this for ads to be scheduled; read from
        /// "Advertisement_level", default 3.
        /// </summary>
        private int allowAdLevel;
        /// <summary>
        /// Seconds a shown ad offer stays before it drains away; read from
        /// "Advertisement_Time_Disppear", default 10.
        /// </summary>
        private int rightAdDuration;
        /// <summary>
        /// Seconds since the "BonusAD_In" tween started playing; that tween's OnPlay callback
        /// resets it to 0.
        /// </summary>
        private float adDisTicker;
        /// <summary>
        /// True from the moment the offer's entry tween plays until the progress reaches 0; only
        /// then does OnUpdate drain RightAdProgress.
        /// </summary>
        private bool rightAdTicking;

        /// <summary>
        /// DRParam table cached in OnOpen. The Update*Button methods read their level-0 defaults
        /// from it, so they depend on OnOpen having run.
        /// </summary>
        private IDataTable<DRParam> paramTable;

        /// <summary>
        /// Coin count the counter last animated to. UpdateCoinsCo animates from this value, and
        /// UpdateCoinText moves it to the stored count right after starting that coroutine.
        /// </summary>
        private BigInteger startCoinCnt;

        /// <summary>
        /// Which reward the current ad offer carries. IAdSource.AdEvent reads it again when the ad
        /// result arrives to choose the event it fires and the counter it increments.
        /// </summary>
        private bool vipBonus = false;

        /// <summary>
        /// Remaining boost time held as an offset from a fixed base DateTime so it can be printed
        /// with "HH:mm:ss". EarningCounterDown stops once the value falls below that base.
        /// </summary>
        private System.DateTime EarningCounterDownTime;

        /// <summary>
        /// Makes sure the halfway color animation plays only once per offer; DoBonusAd_In clears
        /// it.
        /// </summary>
        private bool BonusImageColorAnimFlag = false;

        /// <summary>
        /// Handle of the running earning countdown, kept so UpdateEarningPanel can stop it before
        /// starting a new one.
        /// </summary>
        private Coroutine earningCoroutine;

        /// <summary>
        /// Top-bar entries that GuideRefreshUI shows or hides by player level.
        /// </summary>
        [SerializeField]
        private Transform TopButtonScene;

        [SerializeField]
        private Transform TopButtonTask;

        [SerializeField]
        private Transform TopButtonIncome;

        [SerializeField]
        private Transform TopButtonShop;

        [SerializeField]
        private Transform TopButtonAchievement;

        [SerializeField]
        private Button AchievementButton;

        /// <summary>
        /// Marker shown while the achievement system reports an unclaimed reward.
        /// </summary>
        [SerializeField]
        private Image AchievementTipsImage;

        [SerializeField]
        private Button BossButton;

        /// <summary>
        /// TopBonus, PanelTop and PanelBottom make up the normal view. StartChallenge hides them
        /// (scaling PanelBottom to zero) and shows PanelBoss; EndChallenge reverses this.
        /// </summary>
        [SerializeField]
        private GameObject TopBonus;

        [SerializeField]
        private GameObject PanelTop;

        [SerializeField]
        private GameObject PanelBottom;

        /// <summary>
        /// Door overlay whose tweens cover the swap between the normal and boss views.
        /// </summary>
        [SerializeField]
        private GameObject PanelTransition;

        [SerializeField]
        private GameObject PanelBoss;

        /// <summary>
        /// Guide pointer hands shown by GuideRefreshUI until the property-upgrade guide step is
        /// passed.
        /// </summary>
        [SerializeField]
        private GameObject Hand1;

        [SerializeField]
        private GameObject Hand2;

        [SerializeField]
        private GameObject Hand3;

        /// <summary>
        /// Challenge in progress, assigned in StartChallenge. The BossValueUpdate branch of
        /// OnBossChallengeEvent reads its Target, so that event needs StartChallenge to have run
        /// first.
        /// </summary>
        private DRChallenge CurChallenge;

        /// <summary>
        /// BtnBossCD and BtnBossStart are shown one at a time: the cooldown label while the boss
        /// cooldown runs, the start button once it has passed.
        /// </summary>
        [SerializeField]
        private GameObject BtnBossCD;

        [SerializeField]
        private GameObject BtnBossStart;

        [SerializeField]
        private Text TxtBossCD;

        [SerializeField]
        private Text TxtFinish;

        /// <summary>
        /// Entry to the collection form, shown once any scene has a beaten boss recorded.
        /// </summary>
        [SerializeField]
        private GameObject BtnCollection;

        /// <summary>
        /// Handle of the boss cooldown coroutine, kept so SetupCDMode can restart it without two
        /// copies running.
        /// </summary>
        private Coroutine CountDownCoroutine;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        /// <summary>
        /// Prepares the form each time it opens: reads ad settings, subscribes handlers, builds the
        /// whole UI through Init, plays the top frame tween, announces GameFormShown, then sets up
        /// the boss cooldown and the property buttons.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            earningCoroutine = null;
            rightAdTicking = false;
            paramTable = GameEntry.DataTable.GetDataTable<DRParam>();
            // A missing row falls back to 3; if the row exists, its value must parse as an integer
            // or int.Parse throws.
            var dr = paramTable.GetDataRow(p => p.Name == "Advertisement_level");
            if (dr != null)
            {
                allowAdLevel = int.Parse(dr.Value);
            }
            else
            {
                allowAdLevel = 3;
            }

            // Same pattern as above: a missing row falls back to 10 seconds.
            dr = paramTable.GetDataRow(p => p.Name == "Advertisement_Time_Disppear");
            if (dr != null)
            {
                rightAdDuration = int.Parse(dr.Value);
            }
            else
            {
                rightAdDuration = 10;
            }

            // Each of these five subscriptions has a matching Unsubscribe in OnClose; any handler
            // added here needs a removal there, or it keeps receiving events after the form
            // closes.
            GameEntry.Event.Subscribe(CommonEvent.EventId, _OnCommonEvent);
            GameEntry.Event.Subscribe(AdEarningEvent.EventId, OnGetAdEarning);
            GameEntry.Event.Subscribe(GiftBoughtEvent.EventId, OnGiftBought);
            GameEntry.Event.Subscribe(AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
            GameEntry.Event.Subscribe(BossChallengeEvent.EventId, OnBossChallengeEvent);
            // A zero delay means no ad is scheduled, so the first OnUpdate that meets the level
            // conditions calls PrepareRightAd.
            adTime = 0;
            // Init must come after paramTable is assigned above, because the upgrade panels read
            // their defaults from it.
            Init();
            GameEntry.UnloadSplash();
            var anim = ImgTopPanel.gameObject.GetComponent<DOTweenAnimation>();
            anim.DOPlayById("TopFrame_In");
            // Fired only after Init, so listeners see a fully drawn form.
            var ev = ReferencePool.Acquire<CommonEvent>();
            ev.EventType = CommonEventType.GameFormShown;
            GameEntry.Event.Fire(this, ev);

            // Boss Challenge:
            if (!GameEntry.PersistentData.HasBossTime())
            {
                // Writes a boss time only when none is stored, which leaves an existing cooldown
                // start untouched across reopenings.
                GameEntry.PersistentData.SetPrevBossTime();
            }

            SetupCDMode();
            // Clearing listeners before adding one keeps repeated OnOpen calls from stacking
            // duplicate handlers; every button below follows the same pattern.
            BossButton.onClick.RemoveAllListeners();
            BossButton.onClick.AddListener(() =>
                                           {
                                               // Opening the boss form also marks the boss guide
                                               // step as passed if it was still pending.
                                               if (!GuideInstance.Instance.HasPassGuide(GuideStepEnum.BossChallenge))
                                               {
                                                   GuideInstance.Instance.PassGuide(GuideStepEnum.BossChallenge);
                                               }
                                               
                                               GameEntry.UI.OpenUIForm(UIFormId.BossForm, 1);
                                           });
            UpdateBurgerButton();
            UpdateChallengeButton();
            // Cleared on open; StartChallenge sets it again before any boss-value updates are
            // shown.
            CurChallenge = null;
            
            PauseButton.onClick.RemoveAllListeners();
            PauseButton.onClick.AddListener(() =>
            {
                GameEntry.UI.OpenUIForm(UIFormId.PauseForm);
            });
            
            QuickMakingButton.onClick.RemoveAllListeners();
            // With a count of 0 the click does nothing. Otherwise one unit is deducted and saved
            // first, the CD panel replaces both other panels, and the cooldown length comes from
            // the DRChallengeItem row whose Type matches this property.
            QuickMakingButton.onClick.AddListener(() =>
                                                  {
                                                      int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.SpeedUpMaking);
                                                      if (cnt > 0)
                                                      {
                                                          GameEntry.PersistentData.SetPropertyCount(PropertyType.SpeedUpMaking, cnt - 1);
                                                          QMCDPanel.SetActive(true);
                                                          QMToolPanel.SetActive(false);
                                                          QMNonePanel.SetActive(false);
                                                          DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.SpeedUpMaking);
                                                          StartCoroutine(MakingCDCo(item.CDTime));
                                                          FirePropertyEvent(PropertyType.SpeedUpMaking);
                                                      }
                                                  });
            GoldBurgerButton.onClick.RemoveAllListeners();
            // Same flow as the quick-making button, for the golden-burger property and its GB
            // panels.
            GoldBurgerButton.onClick.AddListener(() =>
                                                 {
                                                     int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.GolderBuger);
                                                     if (cnt > 0)
                                                     {
                                                         GameEntry.PersistentData.SetPropertyCount(PropertyType.GolderBuger, cnt - 1);
                                                         GBCDPanel.SetActive(true);
                                                         GBToolPanel.SetActive(false);
                                                         GBNonePanel.SetActive(false);
                                                         DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.GolderBuger);
                                                         StartCoroutine(GoldenBurgerCDCo(item.CDTime));
                                                         FirePropertyEvent(PropertyType.GolderBuger);
                                                     }
                                                 });
            VIPBurgerButton.onClick.RemoveAllListeners();
            // Same flow for the VIP-burger property and its VB panels.
            VIPBurgerButton.onClick.AddListener(() =>
                                                {
                                                    int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.VIPBurger);
                                                    if (cnt > 0)
                                                    {
                                                        GameEntry.PersistentData.SetPropertyCount(PropertyType.VIPBurger, cnt - 1);
                                                        VBCDPanel.SetActive(true);
                                                        VBToolPanel.SetActive(false);
                                                        VBNonePanel.SetActive(false);
                                                        DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.VIPBurger);
                                                        StartCoroutine(VIPBurgerCDCo(item.CDTime));
                                                        FirePropertyEvent(PropertyType.VIPBurger);
                                                    }
                                                });
            SpeedUpButton.onClick.RemoveAllListeners();
            // Same flow for the conveyor speed-up property and its SU panels.
            SpeedUpButton.onClick.AddListener(() =>
                                              {
                                                  int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.SpeedUpConveyor);
                                                  if (cnt > 0)
                                                  {
                                                      GameEntry.PersistentData.SetPropertyCount(PropertyType.SpeedUpConveyor, cnt - 1);
                                                      SUCDPanel.SetActive(true);
                                                      SUToolPanel.SetActive(false);
                                                      SUNonePanel.SetActive(false);
                                                      DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.SpeedUpConveyor);
                                                      StartCoroutine(ConveyorCDCo(item.CDTime));
                                                      FirePropertyEvent(PropertyType.SpeedUpConveyor);
                                                  }
                                              });
        }

        /// <summary>
        /// Announces that a property was used through a PropertyUsed event, with the property type
        /// as ExtraData.
        /// </summary>
        private void FirePropertyEvent(PropertyType type)
        {
            var ev = ReferencePool.Acquire<CommonEvent>();
            ev.EventType = CommonEventType.PropertyUsed;
            ev.ExtraData = type;
            GameEntry.Event.Fire(this, ev);
        }

        /// <summary>
        /// Counts a cooldown down for the given number of seconds. The remaining time is read
        /// before deltaTime is added, so the first frame shows the full duration with fill 1; with
        /// a duration of 10, after 2.5 seconds it shows fill 0.75 and "7.5s".
        /// </summary>
        private IEnumerator MakingCDCo(int duration)
        {
            var time = 0.0f;
            while (time < duration)
            {
                float tmRemaining = duration - time;
                time += Time.deltaTime;
                QMCDProgress.fillAmount = tmRemaining / duration;
                QMCDProgressText.text = $"{tmRemaining:N1}s";
                yield return new WaitForEndOfFrame();
            }

            // Forces the final frame to an empty bar and "0s", since the loop exits before drawing
            // the value that reaches the end.
            QMCDProgress.fillAmount = 0.0f;
            QMCDProgressText.text = "0s";
            yield return new WaitForEndOfFrame();
            // The count is read again after the cooldown because more units may have been granted
            // meanwhile; the panel shown and the number printed follow that fresh count.
            var cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.SpeedUpMaking);
            QMCDPanel.SetActive(false);
            QMToolPanel.SetActive(cnt > 0);
            QMNonePanel.SetActive(cnt == 0);
            QMToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
        }

        /// <summary>
        /// Same countdown and panel restore as MakingCDCo, applied to the golden-burger panels.
        /// </summary>
        private IEnumerator GoldenBurgerCDCo(int duration)
        {
            var time = 0.0f;
            while (time < duration)
            {
                float tmRemaining = duration - time;
                time += Time.deltaTime;
                GBCDProgress.fillAmount = tmRemaining / duration;
                GBCDProgressText.text = $"{tmRemaining:N1}s";
                yield return new WaitForEndOfFrame();
            }

            GBCDProgress.fillAmount = 0.0f;
            GBCDProgressText.text = "0s";
            yield return new WaitForEndOfFrame();
            int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.GolderBuger);
            GBCDPanel.SetActive(false);
            GBToolPanel.SetActive(cnt > 0);
            GBNonePanel.SetActive(cnt == 0);
            GBToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
        }

        /// <summary>
        /// Same countdown and panel restore as MakingCDCo, applied to the VIP-burger panels.
        /// </summary>
        private IEnumerator VIPBurgerCDCo(int duration)
        {
            var time = 0.0f;
            while (time < duration)
            {
                float tmRemaining = duration - time;
                time += Time.deltaTime;
                VBCDProgress.fillAmount = tmRemaining / duration;
                VBCDProgressText.text = $"{tmRemaining:N1}s";
                yield return new WaitForEndOfFrame();
            }

            VBCDProgress.fillAmount = 0.0f;
            VBCDProgressText.text = "0s";
            yield return new WaitForEndOfFrame();
            int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.VIPBurger);
            VBCDPanel.SetActive(false);
            VBToolPanel.SetActive(cnt > 0);
            VBNonePanel.SetActive(cnt == 0);
            VBToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
        }

        /// <summary>
        /// Same countdown and panel restore as MakingCDCo, applied to the conveyor speed-up panels.
        /// </summary>
        private IEnumerator ConveyorCDCo(int duration)
        {
            var time = 0.0f;
            while (time < duration)
            {
                float tmRemaining = duration - time;
                time += Time.deltaTime;
                SUCDProgress.fillAmount = tmRemaining / duration;
                SUCDProgressText.text = $"{tmRemaining:N1}s";
                yield return new WaitForEndOfFrame();
            }

            SUCDProgress.fillAmount = 0.0f;
            SUCDProgressText.text = "0s";
            yield return new WaitForEndOfFrame();
            int cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.SpeedUpConveyor);
            SUCDPanel.SetActive(false);
            SUToolPanel.SetActive(cnt > 0);
            SUNonePanel.SetActive(cnt == 0);
            SUToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
        }


        /// <summary>
        /// Shows the boss button only while DRChallenge reports a next available challenge.
        /// </summary>
        public void UpdateChallengeButton()
        {
            var challenge = DRChallenge.NextAvailableChallenge();
            if (challenge != null)
            {
                // Turn On button
                BossButton.gameObject.SetActive(true);
            }
            else
            {
                // Turn Off Button
                BossButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the diamond-gain tip, waits 1.5 seconds, then shows the remove-ads tip so the two
        /// messages come one after the other.
        /// </summary>
        private IEnumerator TipNewPlayerGiftCo(int diamond)
        {
            GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, new ObjectPair(false, diamond));
            yield return new WaitForSeconds(1.5f);
            GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, "Shop_Tips_RemoveAD");
        }

        /// <summary>
        /// Switches into the boss view. At player level 10 or below it first marks ten guide steps
        /// as passed, then redraws the four property panels from their stored counts, closes the
        /// doors, and swaps the panels once the left door tween completes. CurChallenge and the
        /// boss texts are set right away, before the doors finish.
        /// </summary>
        public void StartChallenge(Action callback)
        {
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            if (playerLevel <= 10)
            {
                // The capacity of 10 matches the ten steps added below; steps already passed are
                // skipped.
                var lst = new System.Collections.Generic.List<GuideStepEnum>(10);
                lst.Add(GuideStepEnum.BurgerLevelUp);
                lst.Add(GuideStepEnum.ClickConveyor);
                lst.Add(GuideStepEnum.PlayerLevelTo3);
                lst.Add(GuideStepEnum.PlayerToAchievement);
                lst.Add(GuideStepEnum.PlayerToAd);
                lst.Add(GuideStepEnum.PlayerToMap);
                lst.Add(GuideStepEnum.PlayerToShop);
                lst.Add(GuideStepEnum.PlayerToTask);
                lst.Add(GuideStepEnum.PropertyLevelUp);
                lst.Add(GuideStepEnum.WorkStationOpen);
                foreach (var item in lst)
                {
                    if (!GuideInstance.Instance.HasPassGuide(item))
                    {
                        GuideInstance.Instance.PassGuide(item);
                    }
                }
            }

            // 初始化button状态
            var cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.SpeedUpMaking);
            // Every property panel starts out of cooldown in the boss view, showing Tool or None
            // by count, with the count printed on the Tool panel.
            QMToolPanel.SetActive(cnt > 0);
            QMNonePanel.SetActive(cnt == 0);
            QMCDPanel.SetActive(false);
            QMToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
            cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.GolderBuger);
            GBToolPanel.SetActive(cnt > 0);
            GBNonePanel.SetActive(cnt == 0);
            GBCDPanel.SetActive(false);
            GBToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
            cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.VIPBurger);
            VBToolPanel.SetActive(cnt > 0);
            VBCDPanel.SetActive(false);
            VBNonePanel.SetActive(cnt == 0);
            VBToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
            cnt = GameEntry.PersistentData.GetPropertyCount(PropertyType.SpeedUpConveyor);
            SUToolPanel.SetActive(cnt > 0);
            SUCDPanel.SetActive(false);
            SUNonePanel.SetActive(cnt == 0);
            SUToolPanel.GetComponentInChildren<Text>(true).text = $"{cnt}";
            // The transition panel must be active before its tweens are rewound and restarted.
            PanelTransition.SetActive(true);
            RewindChallengeAnims();
            PanelTransition.GetComponents<DOTweenAnimation>()
                           .FirstOrDefault(p => p.id == "Door_In")
                           .DORestartById("Door_In");
            var anim = PanelTransition.GetComponentsInChildren<DOTweenAnimation>()
                                      .FirstOrDefault(p => p.id == "LeftDoor_In");
            // OnComplete replaces any callback set on this tween earlier, so each entry
            // re-registers its own; the callback runs only when the left door has closed over the
            // view.
            anim.tween.OnComplete(() =>
                                  {
                                      callback.Invoke();
                                      TopBonus.SetActive(false);
                                      PanelTop.SetActive(false);
                                      // The bottom panel is scaled to zero rather than
                                      // deactivated; EndChallenge restores a scale of one.
                                      PanelBottom.transform.localScale = UnityEngine.Vector3.zero;
                                      PanelBoss.SetActive(true);
                                      PanelTransition.GetComponents<DOTweenAnimation>()
                                                     .FirstOrDefault(p => p.id == "Door_Out")
                                                     .DORestartById("Door_Out");
                                      PanelBoss.GetComponentsInChildren<DOTweenAnimation>()
                                               .FirstOrDefault(p => p.id == "TopFrame_In")
                                               .DORestartById("TopFrame_In");
                                      PanelBoss.GetComponentsInChildren<DOTweenAnimation>()
                                               .FirstOrDefault(p => p.id == "BottomFrame_In")
                                               .DORestartById("BottomFrame_In");
                                  });
            // Assigned outside the door callback, so boss-value events that arrive while the doors
            // are still closing already find it set.
            CurChallenge = DRChallenge.CurrentChallenge();
            // A final boss shows its localized name; otherwise the text is the scene name plus a
            // 1-based sequence, so sequence 0 in scene 3 reads "<Scene_Name_Stage3 text> - 1".
            if (CurChallenge.FinalBoss)
            {
                BossNameText.text = LocalizeFormatHelper.GetLocalizedString(CurChallenge.BossName);
            }
            else
            {
                string sceneNameKey = $"Scene_Name_Stage{CurChallenge.SceneId}";
                var sceneName = LocalizeFormatHelper.GetLocalizedString(sceneNameKey);
                var idx = 0;
                var seq = CurChallenge.CurrentChallengeIndex(out idx);
                BossNameText.text = sceneName + " - " + (seq + 1);
            }

            // The fight starts at full value, with the text showing the whole target.
            BossValueSlider.value = 1.0f;
            BossValueText.text = CurChallenge.Target.CustomString();
        }
        
        /// <summary>
        /// Returns every challenge-related tween to its start: the transition doors, the time-up
        /// banner, the timer bar and the boss panel. This lets the next StartChallenge or
        /// EndChallenge replay them from the beginning.
        /// </summary>
        private void RewindChallengeAnims()
        {
            var anims = PanelTransition.GetComponentsInChildren<DOTweenAnimation>();
            foreach (var item in anims)
            {
                item.DORewind();
            }

            // These two lookups include inactive children, so the banner and timer tweens are
            // rewound even while hidden.
            var goldenAnim = TxtFinish.transform.parent.gameObject.GetComponentInChildren<DOTweenAnimation>(true);
            goldenAnim.DORewind();
            var timeAnim = BossTimeSlider.GetComponentInChildren<DOTweenAnimation>(true);
            timeAnim.DORewind();
            var bossAnims = PanelBoss.GetComponentsInChildren<DOTweenAnimation>();
            foreach (var item in bossAnims)
            {
                item.DORewind();
            }
        }

        /// <summary>
        /// Leaves the boss view with the same door sequence as StartChallenge. When the left door
        /// closes, it runs the callback, restores the normal panels, and opens the doors again.
        /// </summary>
        public void EndChallenge(Action callback)
        {
            RewindChallengeAnims();
            PanelTransition.GetComponents<DOTweenAnimation>()
                           .FirstOrDefault(p => p.id == "Door_In")
                           .DORestartById("Door_In");
            var anim = PanelTransition.GetComponentsInChildren<DOTweenAnimation>()
                                      .FirstOrDefault(p => p.id == "LeftDoor_In");
            anim.tween.OnComplete(() =>
                                  {
                                      callback.Invoke();
                                      TopBonus.SetActive(true);
                                      PanelTop.SetActive(true);
                                      // Undoes the zero scale that StartChallenge applied.
                                      PanelBottom.transform.localScale = UnityEngine.Vector3.one;
                                      PanelBoss.SetActive(false);

                                      PanelTransition.GetComponents<DOTweenAnimation>()
                                                     .FirstOrDefault(p => p.id == "Door_Out")
                                                     .DORestartById("Door_Out");
                                      var anim2 = PanelTransition.GetComponentsInChildren<DOTweenAnimation>(true)
                                                                 .FirstOrDefault(p => p.id == "LeftDoor_Out");
                                      // Sets an empty completion callback on the door-out tween,
                                      // replacing whatever callback it had before.
                                      anim2.tween.OnComplete(() =>
                                                             {
                                                                 //NOP
                                                             });
                                  });
        }

        /// <summary>
        /// Animates diamondText from orgDiamond to orgDiamond + diff over the given duration. Both
        /// ratio branches evaluate to time / duration, since Lerp(1, 0, 1 - x) equals x; with an
        /// original of 100, a diff of -20 and half the time gone, the text shows 90. The last line
        /// sets the exact total after the loop.
        /// </summary>
        private IEnumerator AddDiamondCo(float duration, int orgDiamond, int diff)
        {
            var time = 0.0f;
            bool increase = true;
            if (diff < 0)
            {
                increase = false;
            }
            else if (diff == 0)
            {
                // A zero diff yields one frame and then continues into the same loop, which keeps
                // printing the unchanged value.
                yield return null;
            }
            else
            {
                UIExtension.PlayDiamondAnimation(diamondText.GetComponentInChildren<Image>(true), "Resource_Zoom");
            }

            while (time < duration)
            {
                time += Time.deltaTime;
                float ratio;
                if (increase)
                {
                    ratio = Mathf.Lerp(0, 1, time / duration);
                }
                else
                {
                    ratio = Mathf.Lerp(1, 0, 1 - time / duration);
                }

                diamondText.text = (orgDiamond + (int) (diff * ratio)).ToString();

                yield return new WaitForEndOfFrame();
            }

            diamondText.text = (orgDiamond + diff).ToString();
        }

        /// <summary>
        /// Saves the new total right away and only animates the display; the collect sound plays
        /// only for gains.
        /// </summary>
        private void AddDiamond(int diff)
        {
            int orgDiamond = GameEntry.PersistentData.GetDiamondCount();
            if (diff > 0)
            {
                PlaySound(Constant.Sound.GotDiamond);
            }

            // The animation starts from the count read before the save below, so it runs from the
            // old value to the new one.
            StartCoroutine(AddDiamondCo(0.5f, orgDiamond, diff));
            GameEntry.PersistentData.SetDiamondCount(orgDiamond + diff);
        }

        /// <summary>
        /// Without the OnlyDiamond flag, the amount comes from DRParam row 25 and shows two tips in
        /// sequence; with the flag, it comes from row 26 and shows a single tip. Either value must
        /// parse as an integer.
        /// </summary>
        private void OnGiftBought(object sender, GameEventArgs e)
        {
            GiftBoughtEvent evt = (GiftBoughtEvent)e;
            int diamond = 0;
            if (!evt.OnlyDiamond)
            {
                DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(25);
                diamond = int.Parse(dr.Value);
                StartCoroutine(TipNewPlayerGiftCo(diamond));
                AddDiamond(diamond);
            }
            else
            {
                DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(26);
                diamond = int.Parse(dr.Value);
                GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, new ObjectPair(false, int.Parse(dr.Value)));
                AddDiamond(diamond);
            }
        }

        public void ShowSwitchTipImage()
        {
            // The "Image_Tips" child is found by name under the scene button each time it is shown
            // or hidden.
            var tipImage = SwitchSceneButton.gameObject.transform.Find("Image_Tips");
            tipImage.gameObject.SetActive(true);
        }

        public void HideSwitchTipImage()
        {
            var tipImage = SwitchSceneButton.gameObject.transform.Find("Image_Tips");
            tipImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the whole main UI once per open: the coin and level display, the level-up button,
        /// the three upgrade panels, the ad and navigation buttons, the manager and earning badges,
        /// and the guide and achievement markers.
        /// </summary>
        private void Init()
        {
            // Setting the animation start to the stored count first means the UpdateCoinText call
            // inside UpdateScoreCoinsUI sees no difference, so opening the form shows the total
            // without a coin animation.
            startCoinCnt = GameEntry.PersistentData.GetCoinCount();
            UpdateScoreCoinsUI();
            UpdateDiamondText();
            var button = levelSlider.transform.parent.Find("Image_Button");
            var but = button.gameObject.GetComponentInChildren<Button>(true);
            but.onClick.RemoveAllListeners();
            but.onClick.AddListener(() =>
                                    {
                                        SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                        int currentPlayerLv = GameEntry.PersistentData.GetPlayerLevel();
                                        // Player level is capped at 200; a click at the cap only
                                        // plays the tap sound.
                                        if (currentPlayerLv >= 200)
                                        {
                                            return;
                                        }

                                        // The += both increments the local and passes the new
                                        // level. The score is reset to 0 so progress toward the
                                        // following level starts over.
                                        GameEntry.PersistentData.SetPlayerLevel(currentPlayerLv += 1);
                                        GameEntry.PersistentData.SetScore(0);
                                        // The level-up button hides and the bar comes back, easing
                                        // down to 0 over 0.2 seconds.
                                        button.gameObject.SetActive(false);
                                        StartCoroutine(SetLevelSliderValue(0, 0.2f));
                                        levelSlider.gameObject.SetActive(true);
                                        var ev = ReferencePool.Acquire<CommonEvent>();
                                        ev.EventType = CommonEventType.PlayerLevelUpgrade;
                                        GameEntry.Event.Fire(this, ev);
                                        UpdateLevelText();
                                    });

            // Each Init method assigns the localization key that its Update method formats with,
            // so the pairs must stay in this order.
            InitBurgerButton();
            UpdateBurgerButton();

            InitSpeedButton();
            UpdateSpeedButton();

            InitCustomerButton();
            UpdateCustomerButton();

            RightAdButton.onClick.RemoveAllListeners();
            // Hides the offer and zeroes both ad counters, so OnUpdate schedules a fresh delay;
            // the reward itself arrives later through IAdSource.AdEvent.
            RightAdButton.onClick.AddListener(() =>
                                              {
                                                  SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                                  RightAdCont.gameObject.SetActive(false);
                                                  adTimeCnt = 0;
                                                  adTime = 0;
                                                  var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                                                  sdkManager.ShowRewardVideo(this, AdType.GameFormRightAd);
                                              });

            SwitchSceneButton.onClick.RemoveAllListeners();
            SwitchSceneButton.onClick.AddListener(() =>
                                                  {
                                                      SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                                      GameEntry.UI.OpenUIForm(UIFormId.SwitchScene);
                                                  });

            ShopButton.onClick.RemoveAllListeners();
            ShopButton.onClick.AddListener(() =>
                                           {
                                               SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                               GameEntry.UI.OpenUIForm(UIFormId.ShopForm);
                                           });

            // Draws the manager badges and any running earning boost from persisted data.
            UpdateLobbyManagerPanel();
            UpdateDutyManagerPanel();
            UpdateEarningPanel();

            SettingButton.onClick.RemoveAllListeners();
            SettingButton.onClick.AddListener(() =>
                                              {
                                                  SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                                  GameEntry.UI.OpenUIForm(UIFormId.SettingForm);
                                              });
            TaskButton.onClick.RemoveAllListeners();
            TaskButton.onClick.AddListener(() =>
                                           {
                                               GameEntry.UI.OpenUIForm(UIFormId.TaskForm);
                                           });
            AdEarningButton.onClick.RemoveAllListeners();
            AdEarningButton.onClick.AddListener(() =>
                                                {
                                                    GameEntry.UI.OpenUIForm(UIFormId.AdEarningForm);
                                                });
            AchievementButton.onClick.RemoveAllListeners();
            AchievementButton.onClick.AddListener(() =>
                                                {
                                                    GameEntry.UI.OpenUIForm(UIFormId.AchievementForm);
                                                });
            // Applies level-based unlocks last, after every button and panel exists.
            GuideRefreshUI();
            _AchievementRefreshUI();
        }

        /// <summary>
        /// Redraws the earning badge whenever an ad-earning event arrives, which starts the
        /// countdown for a newly granted boost.
        /// </summary>
        private void OnGetAdEarning(object sender, GameEventArgs e)
        {
            UpdateEarningPanel();
        }

        /// <summary>
        /// Updates the boost countdown once a second. The elapsed time is recomputed from
        /// DateTime.Now each pass, so a stalled frame does not stretch the boost. The text is
        /// written before EarningCounterDownTime is advanced, so it shows the value from the
        /// previous pass. The loop ends once the remaining time goes below zero.
        /// </summary>
        private IEnumerator EarningCounterDown(DateTime setTime, int seconds)
        {
            DateTime orgDt = new DateTime(2001, 1, 1, 0, 0, 0);
            while (EarningCounterDownTime >= orgDt)
            {
                System.TimeSpan diff = DateTime.Now - setTime;
                // For example, with a total of 1800 seconds and 450 already elapsed, the bar is at
                // 0.75.
                EarningSlider.value = 1.0f - (float) (diff.TotalSeconds / seconds);
                EarningText.text = EarningCounterDownTime.ToString("HH:mm:ss");
                EarningCounterDownTime = orgDt.AddSeconds(seconds - diff.TotalSeconds);
                yield return new WaitForSeconds(1.0f);
            }

            EarningSlider.value = 0.0f;
            EarningText.text = "0:0:0";
            // Both multipliers go back to 1 no matter which kind of boost was running, and the
            // ad-earning entry becomes available again.
            BurgerUtility.CoinTimes = 1;
            BurgerUtility.AdEarning = 1;
            var anim = ImgEarningCont.GetComponent<DOTweenAnimation>();
            anim.DOPlayById("earning2x_Out");
            AdEarningButton.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// The first successful upgrade of any kind passes the property-upgrade guide step and
        /// hides the three pointer hands; later upgrades do nothing here.
        /// </summary>
        private void HandlePlayerGuide()
        {
            if (!GuideInstance.Instance.HasPassGuide(GuideStepEnum.PropertyLevelUp))
            {
                GuideInstance.Instance.PassGuide(GuideStepEnum.PropertyLevelUp);
                Hand1.SetActive(false);
                Hand2.SetActive(false);
                Hand3.SetActive(false);
                GuideRefreshUI();
            }
        }

        /// <summary>
        /// A purchased boost (GetEarningData) takes precedence over an ad boost (GetAdEarning).
        /// Purchased durations are in minutes (DREarning.Time), ad durations are in seconds. For
        /// example, an ad boost of 1800 seconds started 600 seconds ago sets AdEarning to 2, the
        /// bar to 0.667, the text to 00:20:00, and starts a 1800-second countdown.
        /// </summary>
        public void UpdateEarningPanel()
        {
            bool show = false;
            ObjectPair pair = GameEntry.PersistentData.GetEarningData();
            ObjectPair pair2 = GameEntry.PersistentData.GetAdEarning();
            // With no purchased boost the ad-earning entry is always offered, even while an ad
            // boost is running.
            if (pair == null)
            {
                AdEarningButton.transform.parent.gameObject.SetActive(true);
                if (pair2 != null)
                {
                    DateTime tm = (DateTime) pair2.Second;
                    int seconds = (int) pair2.First;
                    var diff = DateTime.Now - tm;
                    // An expired ad boost leaves show false, so the badge is hidden below.
                    if (diff.TotalSeconds <= seconds)
                    {
                        show = true;
                        BurgerUtility.AdEarning = 2;
                        EarningFacText.text = $"x{2}";
                        EarningSlider.value = 1.0f - (float) (diff.TotalSeconds / seconds);
                        EarningCounterDownTime = new DateTime(2001, 1, 1, 0, 0, 0);
                        EarningCounterDownTime = EarningCounterDownTime.AddSeconds(seconds - diff.TotalSeconds);
                        EarningText.text = EarningCounterDownTime.ToString("HH:mm:ss");
                        // The old countdown is stopped first so two coroutines never write the
                        // same bar and text.
                        if (earningCoroutine != null)
                        {
                            StopCoroutine(earningCoroutine);
                        }

                        earningCoroutine = StartCoroutine(EarningCounterDown(tm, seconds));
                    }
                }
            }
            else
            {
                // The ad-earning entry is hidden while a purchased record exists and shown again
                // below if that boost has run out.
                AdEarningButton.transform.parent.gameObject.SetActive(false);
                DateTime tm = (DateTime) pair.Second;
                int type = (int) pair.First;
                DREarning earning = GameEntry.DataTable.GetDataTable<DREarning>().GetDataRow(type);
                var diff = DateTime.Now - tm;
                // For example, a 30-minute boost bought 10 minutes ago sets CoinTimes to the row's
                // multiple, the bar to 0.667, the text to 00:20:00, and starts a countdown of 30 ×
                // 60 = 1800 seconds.
                if (diff.TotalMinutes <= earning.Time)
                {
                    show = true;
                    BurgerUtility.CoinTimes = earning.Multiple;
                    EarningFacText.text = $"x{earning.Multiple}";
                    EarningSlider.value = 1.0f - (float) (diff.TotalMinutes / earning.Time);
                    EarningCounterDownTime = new DateTime(2001, 1, 1, 0, 0, 0);
                    EarningCounterDownTime = EarningCounterDownTime.AddMinutes(earning.Time - diff.TotalMinutes);
                    EarningText.text = EarningCounterDownTime.ToString("HH:mm:ss");
                    if (earningCoroutine != null)
                    {
                        StopCoroutine(earningCoroutine);
                    }

                    earningCoroutine = StartCoroutine(EarningCounterDown(tm, earning.Time * 60));
                }
                else
                {
                    AdEarningButton.transform.parent.gameObject.SetActive(true);
                }
            }

            if (show)
            {
                ImgEarningCont.gameObject.SetActive(true);
                var anim = ImgEarningCont.gameObject.GetComponent<DOTweenAnimation>();
                // The badge tween is rewound to its start so a later "earning2x_Out" plays from
                // the shown state.
                anim.DORewind();
            }
            else
            {
                ImgEarningCont.gameObject.SetActive(false);
            }
        }

        public void UpdateLobbyManagerPanel()
        {
            if (GameEntry.PersistentData.GetLobbyFlag())
            {
                ImgLobbyManager.gameObject.SetActive(true);
                DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Shop_Manager_Lobby_Multiple");
                // The lobby multiplier is read only while the flag is set; a missing row falls
                // back to 2.
                BurgerUtility.LobbyFactor = dr != null ? int.Parse(dr.Value) : 2;
            }
            else
            {
                ImgLobbyManager.gameObject.SetActive(false);
            }
        }

        public void UpdateDutyManagerPanel()
        {
            if (GameEntry.PersistentData.GetDutyFlag())
            {
                ImgDutyManager.gameObject.SetActive(true);
            }
            else
            {
                ImgDutyManager.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Tells listeners that coins were spent; each successful upgrade click fires it after the
        /// coins are saved.
        /// </summary>
        private void FireSpendEvent()
        {
            var ev = ReferencePool.Acquire<CommonEvent>();
            ev.EventType = CommonEventType.CoinsSpent;
            GameEntry.Event.Fire(this, ev);
        }

        /// <summary>
        /// Sets the customer localization keys and wires the customer upgrade. A click looks up the
        /// next level's row for the current scene; no row means the track is at maximum and nothing
        /// happens. Too few coins disable the button. Otherwise the new level and coin total are
        /// saved before the panel, coin counter and all three buttons are refreshed, then the
        /// spend, achievement, guide and SDK statistics follow.
        /// </summary>
        private void InitCustomerButton()
        {
            // CustomerButton
            customerFrequencyFormat = $"Upgrade_Customer_Min";
            maxCustomerFormat = "Upgrade_Seat";
            CustomerButton.onClick.RemoveAllListeners();
            CustomerButton.onClick.AddListener(() =>
                                               {
                                                   SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                                   var level = GameEntry.PersistentData.GetCustomerUpgradeLevel(0);
                                                   var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                                                   var customerUpgrade = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                                                                  .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
                                                   // A missing next-level row also skips the sound-free
                                                   // refresh, so a maxed button's state stays as
                                                   // UpdateButtonsStatus left it.
                                                   if (customerUpgrade != null)
                                                   {
                                                       var coinCnt = GameEntry.PersistentData.GetCoinCount();
                                                       if (coinCnt < customerUpgrade.Price)
                                                       {
                                                           CustomerButton.interactable = false;
                                                       }
                                                       else
                                                       {
                                                           CustomerButton.interactable = true;
                                                           GameEntry.PersistentData.SetCustomerUpgradeLevel(level + 1, 0);
                                                           GameEntry.PersistentData.SetCoinCount(coinCnt - customerUpgrade.Price);
                                                           UpdateCustomerButton(true);
                                                           UpdateCoinText();
                                                           UpdateButtonsStatus();
                                                           FireSpendEvent();
                                                           HandleUpgradeAchieve();
                                                           HandlePlayerGuide();
                                                           var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                                                           sdkManager.SceneUpgradeObj.level = level + 1;
                                                           sdkManager.SceneUpgradeObj.content = "customer";
                                                           sdkManager.SendEvent(SDKStatisticsEventType.SceneUpgrade);
                                                       }
                                                   }
                                               });
        }

        /// <summary>
        /// Draws the customer panel in one of three states: level 0 uses DRParam defaults with the
        /// level-1 price; a tier below 100% shows its percentage and the next level's price; a full
        /// tier shows the scene's highest-level values, hides the price and shows Panel_Max.
        /// Setting clickedButton adds the upgrade sound and color effect.
        /// </summary>
        private void UpdateCustomerButton(bool clickedButton = false)
        {
            var level = GameEntry.PersistentData.GetCustomerUpgradeLevel(0);
            CustomerLevelText.text = level.ToString();
            var sceneId = GameEntry.PersistentData.GetCurrentLevel();
            var customerUpgrade = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == level);
            if (level == 0)
            {
                // At level 0 no row for the current level is used; the price shown is that of
                // level 1.
                customerUpgrade = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                          .GetDataRow(p => p.SceneId == sceneId && p.Level == 1);
                CustomerUpgradePrice.text = customerUpgrade.Price.CustomString();
                CustomerUpgradeSlider.value = 0.0f;
                DRParam dr = paramTable.GetDataRow(p => p.Name == "Defalut_Customer_Frequency");
                // Parsed with the invariant culture so a decimal point in the table reads the same
                // on every device locale.
                decimal freq = decimal.Parse(dr.Value, CultureInfo.InvariantCulture);
                string fmt = LocalizeFormatHelper.GetLocalizedString(customerFrequencyFormat);
                CustomerFrequencyText.text = LocalizeFormatHelper.FormatValue(fmt, freq, "#,###.##");
                dr = paramTable.GetDataRow(p => p.Name == "Defalut_Customer_Number");
                var customerNum = int.Parse(dr.Value);
                fmt = LocalizeFormatHelper.GetLocalizedString(maxCustomerFormat);
                MaxCustomerText.text = LocalizeFormatHelper.FormatValue(fmt, customerNum);
            }
            else if (customerUpgrade.UpgradePercentage < 1.0f)
            {
                var customerUpgradeNext = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                                  .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
                CustomerUpgradePrice.text = customerUpgradeNext.Price.CustomString();
                CustomerUpgradeSlider.value = customerUpgrade.UpgradePercentage;
                // Percentage 0 right after a click means the purchase began a new tier, which
                // plays the color flash and the upgrade sound.
                if (customerUpgrade.UpgradePercentage == 0.0f && clickedButton)
                {
                    var sliderFiller = CustomerUpgradeSlider.transform.Find("Image_Upgrade").gameObject;
                    var anim = sliderFiller.GetComponent<DOTweenAnimation>();
                    anim.DORestartById("Color_In");
                    SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.PSCUpgrade);
                }

                string fmt = LocalizeFormatHelper.GetLocalizedString(customerFrequencyFormat);
                CustomerFrequencyText.text = LocalizeFormatHelper.FormatValue(fmt, (decimal) customerUpgrade.IdleCustomerFactor, "#,###.##");
                fmt = LocalizeFormatHelper.GetLocalizedString(maxCustomerFormat);
                MaxCustomerText.text = LocalizeFormatHelper.FormatValue(fmt, customerUpgrade.CustomerSpace);
            }
            else
            {
                // Max
                var maxLevel = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                        .GetDataRows(p => p.SceneId == sceneId)
                                        .OrderBy(p => p.Level)
                                        .LastOrDefault();
                CustomerUpgradeSlider.value = 1.0f;
                string fmt = LocalizeFormatHelper.GetLocalizedString(maxCustomerFormat);
                MaxCustomerText.text = LocalizeFormatHelper.FormatValue(fmt, maxLevel.CustomerSpace);
                fmt = LocalizeFormatHelper.GetLocalizedString(customerFrequencyFormat);
                CustomerFrequencyText.text = LocalizeFormatHelper.FormatValue(fmt, (decimal) maxLevel.IdleCustomerFactor, "#,###.##");
                CustomerUpgradePrice.gameObject.SetActive(false);
                var panelMax = CustomerButtonCont.transform.parent.Find("Panel_Max");
                panelMax.gameObject.SetActive(true);
                if (clickedButton)
                {
                    SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.PSCUpgrade);
                }
            }
        }

        /// <summary>
        /// Wires the speed upgrade with the same purchase flow as the customer button. It also
        /// fires ConveyorSpeedChanged after the new level is saved, so listeners that react to the
        /// event read the updated level.
        /// </summary>
        private void InitSpeedButton()
        {
            upgradeSpacingFormat = $"Upgrade_Spacing";
            SpeedUpgradeButton.onClick.RemoveAllListeners();
            SpeedUpgradeButton.onClick.AddListener(() =>
                                                   {
                                                       SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                                       var level = GameEntry.PersistentData.GetSpeedLevel(0);
                                                       var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                                                       var speedUpgrade = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                                                                  .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
                                                       if (speedUpgrade != null)
                                                       {
                                                           var coinCnt = GameEntry.PersistentData.GetCoinCount();
                                                           if (coinCnt < speedUpgrade.Price)
                                                           {
                                                               SpeedUpgradeButton.interactable = false;
                                                           }
                                                           else
                                                           {
                                                               SpeedUpgradeButton.interactable = true;
                                                               GameEntry.PersistentData.SetSpeedLevel(level + 1, 0);
                                                               GameEntry.PersistentData.SetCoinCount(coinCnt - speedUpgrade.Price);
                                                               UpdateSpeedButton(true);
                                                               var ev = ReferencePool.Acquire<CommonEvent>();
                                                               ev.EventType = CommonEventType.ConveyorSpeedChanged;
                                                               GameEntry.Event.Fire(this, ev);
                                                               UpdateCoinText();
                                                               UpdateButtonsStatus();
                                                               FireSpendEvent();
                                                               HandleUpgradeAchieve();
                                                               HandlePlayerGuide();
                                                               var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                                                               sdkManager.SceneUpgradeObj.level = level + 1;
                                                               sdkManager.SceneUpgradeObj.content = "speed";
                                                               sdkManager.SendEvent(SDKStatisticsEventType.SceneUpgrade);
                                                           }
                                                       }
                                                   });
        }

        /// <summary>
        /// Schedules the next ad offer. "Advertisement_Time_Interval" is read as "from,to"; the
        /// integer Random.Range excludes its maximum, so to + 1 makes the upper bound reachable.
        /// The default of 45 and 60 gives a whole-second delay from 45 to 60 inclusive. A row with
        /// fewer than two comma-separated parts would throw.
        /// </summary>
        private void PrepareRightAd()
        {
            // The count restarts at 0 so the new delay is measured from now.
            adTimeCnt = 0;
            var from = 45;
            var to = 60;
            DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_Time_Interval");
            if (dr != null)
            {
                var lst = dr.Value.Split(',');
                from = int.Parse(lst[0]);
                to = int.Parse(lst[1]);
            }

            adTime = UnityEngine.Random.Range(from, to + 1);
        }

        /// <summary>
        /// Draws the speed panel with the same three states as UpdateCustomerButton: level-0
        /// defaults from DRParam, a partial tier with the next level's price, or the highest-level
        /// values with Panel_Max shown.
        /// </summary>
        private void UpdateSpeedButton(bool buttonClicked = false)
        {
            var level = GameEntry.PersistentData.GetSpeedLevel(0);
            SpeedLevelText.text = level.ToString();
            var sceneId = GameEntry.PersistentData.GetCurrentLevel();
            if (level == 0)
            {
                var speedUpgrade = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                            .GetDataRow(p => p.SceneId == sceneId && p.Level == 1);
                SpeedUpgradePriceText.text = speedUpgrade.Price.CustomString();
                SpacingSlider.value = 0.0f;
                DRParam dr = paramTable.GetDataRow(p => p.Name == "Defalut_Speed_Conveyer");
                float speedFactor = float.Parse(dr.Value, CultureInfo.InvariantCulture);
                // The "F1" format rounds to one decimal place, so a factor of 1.25 may display as
                // x1.3 or x1.2 depending on how the float rounds.
                SpeedFactorText.text = $"x{speedFactor:F1}";
                dr = paramTable.GetDataRow(p => p.Name == "Defalut_Speed_Spacing");
                var space = int.Parse(dr.Value);
                var fmt = LocalizeFormatHelper.GetLocalizedString(upgradeSpacingFormat);
                SpacingFactorText.text = LocalizeFormatHelper.FormatValue(fmt, space);
            }
            else
            {
                var speedUpgrade = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                if (speedUpgrade.UpgradePercentage < 1.0f)
                {
                    var nextSpeedUpgrade = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                                 .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
                    SpeedUpgradePriceText.text = nextSpeedUpgrade.Price.CustomString();
                    SpacingSlider.value = speedUpgrade.UpgradePercentage;
                    if (speedUpgrade.UpgradePercentage == 0.0f && buttonClicked)
                    {
                        var sliderFiller = SpacingSlider.transform.Find("Image_Upgrade").gameObject;
                        var anim = sliderFiller.GetComponent<DOTweenAnimation>();
                        anim.DORestartById("Color_In");
                        SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.PSCUpgrade);
                    }

                    SpeedFactorText.text = $"x{speedUpgrade.ConveyorSpeedFactor:F1}";
                    var fmt = LocalizeFormatHelper.GetLocalizedString(upgradeSpacingFormat);
                    SpacingFactorText.text = LocalizeFormatHelper.FormatValue(fmt, speedUpgrade.BurgerSpaceFactor);
                }
                else
                {
                    // Max
                    var maxLevel = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                            .GetDataRows(p => p.SceneId == sceneId)
                                            .OrderBy(p => p.Level)
                                            .LastOrDefault();
                    SpeedFactorText.text = $"x{maxLevel.ConveyorSpeedFactor:F1}";
                    var fmt = LocalizeFormatHelper.GetLocalizedString(upgradeSpacingFormat);
                    SpacingFactorText.text = LocalizeFormatHelper.FormatValue(fmt, maxLevel.BurgerSpaceFactor);
                    SpacingSlider.value = 1.0f;
                    SpeedUpgradePriceText.gameObject.SetActive(false);
                    var panelMax = SpeedButtonCont.transform.parent.Find("Panel_Max");
                    panelMax.gameObject.SetActive(true);
                    if (buttonClicked)
                    {
                        SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.PSCUpgrade);
                    }
                }
            }
        }

        /// <summary>
        /// Wires the burger price upgrade with the same purchase flow as the customer button,
        /// reporting "price" to the SDK statistics event.
        /// </summary>
        private void InitBurgerButton()
        {
            upgradeGoldenFormat = $"Upgrade_Golden";
            PriceUpgradeButton.onClick.RemoveAllListeners();
            PriceUpgradeButton.onClick.AddListener(() =>
                                                   {
                                                       SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                                                       var level = GameEntry.PersistentData.GetBurgerPriceLevel(0);
                                                       var sceneId = GameEntry.PersistentData.GetCurrentLevel();
                                                       var priceUpgrade = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                                                                  .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
                                                       if (priceUpgrade != null)
                                                       {
                                                           var coinCnt = GameEntry.PersistentData.GetCoinCount();
                                                           if (coinCnt < priceUpgrade.Price)
                                                           {
                                                               PriceUpgradeButton.interactable = false;
                                                           }
                                                           else
                                                           {
                                                               PriceUpgradeButton.interactable = true;
                                                               GameEntry.PersistentData.SetBurgerPriceLevel(level + 1, 0);
                                                               GameEntry.PersistentData.SetCoinCount(coinCnt - priceUpgrade.Price);
                                                               UpdateBurgerButton(true);
                                                               UpdateCoinText();
                                                               UpdateButtonsStatus();
                                                               FireSpendEvent();
                                                               HandleUpgradeAchieve();
                                                               HandlePlayerGuide();
                                                               var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                                                               sdkManager.SceneUpgradeObj.level = level + 1;
                                                               sdkManager.SceneUpgradeObj.content = "price";
                                                               sdkManager.SendEvent(SDKStatisticsEventType.SceneUpgrade);
                                                           }
                                                       }
                                                   });
        }

        /// <summary>
        /// Adds one to the scene's function-level achievement only when none of the three tracks
        /// has a next-level row, meaning all three are maxed. The click handlers call it only after
        /// a successful purchase, and no purchase can happen once every track is maxed, so the
        /// count is added on the purchase that maxes the last track. The achievement type is looked
        /// up by the current scene id.
        /// </summary>
        private void HandleUpgradeAchieve()
        {
            var sceneId = GameEntry.PersistentData.GetCurrentLevel();
            var level = GameEntry.PersistentData.GetSpeedLevel(0);
            var speedUpgrade = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                        .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
            if (speedUpgrade != null)
            {
                return;
            }

            level = GameEntry.PersistentData.GetBurgerPriceLevel(0);
            var priceUpgrade = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                        .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
            if (priceUpgrade != null)
            {
                return;
            }

            level = GameEntry.PersistentData.GetCustomerUpgradeLevel(0);
            var customerUpgrade = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
            if (customerUpgrade != null)
            {
                return;
            }

            AchievementInstance.Instance._AddAchievementCount(AchievementInstance.Instance._SceneFunctionLevelTypes[sceneId], 1);
        }

        /// <summary>
        /// Enables each upgrade button only while the coin total covers its next level's price. A
        /// track at maximum has no next row and keeps whatever interactable state it already had.
        /// </summary>
        private void UpdateButtonsStatus()
        {
            var sceneId = GameEntry.PersistentData.GetCurrentLevel();
            var level = GameEntry.PersistentData.GetBurgerPriceLevel(0);
            var priceUpgrade = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                       .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
            var coinCnt = GameEntry.PersistentData.GetCoinCount();
            if (priceUpgrade != null)
            {
                if (coinCnt < priceUpgrade.Price)
                {
                    PriceUpgradeButton.interactable = false;
                }
                else
                {
                    PriceUpgradeButton.interactable = true;
                }
            }

            // Speed Button
            level = GameEntry.PersistentData.GetSpeedLevel(0);
            var speedUpgrade = GameEntry.DataTable.GetDataTable<DRSpeedUpgrade>()
                                        .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
            if (speedUpgrade != null)
            {
                if (coinCnt < speedUpgrade.Price)
                {
                    SpeedUpgradeButton.interactable = false;
                }
                else
                {
                    SpeedUpgradeButton.interactable = true;
                }
            }

            // Customer Button
            level = GameEntry.PersistentData.GetCustomerUpgradeLevel(0);
            var customerUpgrade = GameEntry.DataTable.GetDataTable<DRCustomerUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
            if (customerUpgrade != null)
            {
                if (coinCnt < customerUpgrade.Price)
                {
                    CustomerButton.interactable = false;
                }
                else
                {
                    CustomerButton.interactable = true;
                }
            }
        }

        /// <summary>
        /// Draws the burger price panel in the same three states as the other upgrade panels. The
        /// golden-burger ratio is shown as a truncated whole percent, so 0.155 displays as 15.
        /// </summary>
        private void UpdateBurgerButton(bool buttonClicked = false)
        {
            var level = GameEntry.PersistentData.GetBurgerPriceLevel(0);
            PriceLevelText.text = level.ToString();
            var sceneId = GameEntry.PersistentData.GetCurrentLevel();
            if (level == 0)
            {
                var priceUpgrade = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == 1);
                DRParam dr = paramTable.GetDataRow(p => p.Name == "Defalut_Price_Multiple");
                var mul = float.Parse(dr.Value, CultureInfo.InvariantCulture);
                BurgerPriceFactorText.text = $"x{mul:F1}";
                dr = paramTable.GetDataRow(p => p.Name == "Defalut_Price_GoldenRatio");
                mul = float.Parse(dr.Value, CultureInfo.InvariantCulture);
                var fmt = LocalizeFormatHelper.GetLocalizedString(upgradeGoldenFormat);
                GoldenBurgerFactorText.text = LocalizeFormatHelper.FormatValue(fmt, (int) (mul * 100));
                GoldenFactorSlider.value = 0.0f;
                PriceUpgradePriceText.text = priceUpgrade.Price.CustomString();
            }
            else
            {
                var priceUpgrade = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                // Read before the branch, and used only while the current tier is below 100%.
                var nextPriceUpgrade = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                               .GetDataRow(p => p.SceneId == sceneId && p.Level == level + 1);
                if (priceUpgrade.UpgradePercentage < 1.0f)
                {
                    PriceUpgradePriceText.text = nextPriceUpgrade.Price.CustomString();
                    GoldenFactorSlider.value = priceUpgrade.UpgradePercentage;
                    if (priceUpgrade.UpgradePercentage == 0.0f && buttonClicked)
                    {
                        var sliderFiller = GoldenFactorSlider.transform.Find("Image_Upgrade").gameObject;
                        var anim = sliderFiller.GetComponent<DOTweenAnimation>();
                        anim.DORestartById("Color_In");
                        SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.PSCUpgrade);
                    }

                    BurgerPriceFactorText.text = $"x{priceUpgrade.PriceFactor:F1}";
                    var fmt = LocalizeFormatHelper.GetLocalizedString(upgradeGoldenFormat);
                    GoldenBurgerFactorText.text = LocalizeFormatHelper.FormatValue(fmt, (int) (priceUpgrade.GoldenBurger * 100));
                }
                else
                {
                    // Max
                    var maxLevel = GameEntry.DataTable.GetDataTable<DRPriceUpgrade>()
                                           .GetDataRow(p => p.SceneId == sceneId && p.Level == level);
                    BurgerPriceFactorText.text = $"x{maxLevel.PriceFactor:F1}";
                    var fmt = LocalizeFormatHelper.GetLocalizedString(upgradeGoldenFormat);
                    GoldenBurgerFactorText.text = LocalizeFormatHelper.FormatValue(fmt, (int) (maxLevel.GoldenBurger * 100));
                    GoldenFactorSlider.value = 1.0f;
                    PriceUpgradePriceText.gameObject.SetActive(false);
                    var panelMax = PriceButtonCont.transform.parent.Find("Panel_Max");
                    panelMax.gameObject.SetActive(true);
                    if (buttonClicked)
                    {
                        SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.PSCUpgrade);
                    }
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }


        /// <summary>
        /// Redraws the coin and score display, then enables the upgrade buttons against the updated
        /// coin total.
        /// </summary>
        public void UpdateScoreAndCoins()
        {
            UpdateScoreCoinsUI();
            UpdateButtonsStatus();
        }

        /// <summary>
        /// Reapplies every localized label and redraws the upgrade panels so their formatted texts
        /// use the new language.
        /// </summary>
        public void ChangeLanguage()
        {
            UpgradePriceText.text = LocalizeFormatHelper.GetLocalizedString("Upgrade_Price");
            UpgradeSpeedText.text = LocalizeFormatHelper.GetLocalizedString("Upgrade_Speed");
            UpgradeCustomerText.text = LocalizeFormatHelper.GetLocalizedString("Upgrade_Customer");
            UpdateBurgerButton();
            UpdateSpeedButton();
            UpdateCustomerButton();
            UpdateLockLevelText();
            UpdateLevelText();
        }

        /// <summary>
        /// Formats the player level into the localized "Level_Level" string.
        /// </summary>
        private void UpdateLevelText()
        {
            var fmt = LocalizeFormatHelper.GetLocalizedString("Level_Level");
            var lv = GameEntry.PersistentData.GetPlayerLevel();
            levelText.text = LocalizeFormatHelper.FormatValue(fmt, lv);
        }

        private void UpdateLockLevelText()
        {
            var plLevel = GameEntry.PersistentData.GetPlayerLevel();
            // Lock labels apply only below level 1, the level GuideRefreshUI unlocks the buttons at.
            if (plLevel >= 1)
            {
                return;
            }

            var priceLockText = PriceButtonCont.transform.parent.Find("Close_Image/Image_lock/Text").GetComponent<Text>();
            var speedLockText = SpeedButtonCont.transform.parent.Find("Close_Image/Image_lock/Text").GetComponent<Text>();
            var customerLockText = CustomerButtonCont.transform.parent.Find("Close_Image/Image_lock/Text").GetComponent<Text>();
            var fmt = LocalizeFormatHelper.GetLocalizedString("Level_LV");
            priceLockText.text = LocalizeFormatHelper.FormatValue(fmt, 1);
            speedLockText.text = LocalizeFormatHelper.FormatValue(fmt, 1);
            customerLockText.text = LocalizeFormatHelper.FormatValue(fmt, 1);
        }

        /// <summary>
        /// Animates the coin counter from startCoinCnt to the stored count over the given duration.
        /// The ratio is an integer percent, and the BigInteger diff is multiplied before dividing
        /// so very large totals keep their precision. For example, with a diff of 1000 and 37.9% of
        /// the time gone, the ratio is 37 and the text shows the original plus 370.
        /// </summary>
        private IEnumerator UpdateCoinsCo(float duration)
        {
            var time = 0.0f;
            bool increase = true;
            BigInteger targetCoin = GameEntry.PersistentData.GetCoinCount();
            BigInteger orgCoin = startCoinCnt;
            BigInteger diff = targetCoin - startCoinCnt;
            if (diff < 0)
            {
                increase = false;
            }
            else if (diff == 0)
            {
                // A zero diff yields one frame and then runs the loop, which keeps printing the
                // unchanged total.
                StopCoroutine(UpdateCoinsCo(0.5f));
                yield return null;
            }
            else
            {
                // Only a gain plays the coin zoom.
                UIExtension.PlayCoinAnimation(coinCntText.GetComponentInChildren<Image>(true), "Resource_Zoom");
            }

            while (time < duration)
            {
                time += Time.deltaTime;
                int ratio;
                if (increase)
                {
                    // As in AddDiamondCo, both branches produce the same fraction, since Lerp(1,
                    // 0, 1 - x) equals x.
                    ratio = (int) (Mathf.Lerp(0, 1, time / duration) * 100);
                }
                else
                {
                    ratio = (int) (Mathf.Lerp(1, 0, 1 - time / duration) * 100);
                }

                coinCntText.text = (orgCoin + diff * ratio / 100).CustomString();

                yield return new WaitForEndOfFrame();
            }

            coinCntText.text = (orgCoin + diff).CustomString();
        }

        private void UpdateCoinText()
        {
            // Started and stopped by name, so the running count-up is the one stopped.
            StopCoroutine("UpdateCoinsCo");
            StartCoroutine("UpdateCoinsCo", 0.5f);
            // Must stay after StartCoroutine: the coroutine runs at once up to its first yield and
            // captures the old startCoinCnt as its starting point. Moving this line earlier would
            // make every animation see a zero difference.
            startCoinCnt = GameEntry.PersistentData.GetCoinCount();
        }

        public void UpdateDiamondText()
        {
            diamondText.text = $"{GameEntry.PersistentData.GetDiamondCount()}";
        }

        /// <summary>
        /// Eases the level bar from its current value to the target over the given duration, then
        /// sets the exact target.
        /// </summary>
        private IEnumerator SetLevelSliderValue(float value, float duration)
        {
            var time = 0.0f;
            var orgValue = levelSlider.value;
            while (time < duration)
            {
                time += Time.deltaTime;
                levelSlider.value = Mathf.Lerp(orgValue, value, time / duration);
                yield return new WaitForEndOfFrame();
            }

            levelSlider.value = value;
        }

        /// <summary>
        /// Refreshes the coin counter and level text, then either offers a level-up or sets the
        /// bar's progress. When the next DRPlayerLevel row is missing nothing changes, so the top
        /// level keeps its last bar state.
        /// </summary>
        private void UpdateScoreCoinsUI()
        {
            BigInteger score = GameEntry.PersistentData.GetScore();
            UpdateCoinText();
            UpdateLevelText();
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            var plUpgrade = GameEntry.DataTable.GetDataTable<DRPlayerLevel>().GetDataRow(playerLevel + 1);
            if (plUpgrade != null)
            {
                // Reaching the target fills the bar, swaps it for the level-up button, and
                // notifies the guide system.
                if (score >= plUpgrade.Target)
                {
                    // Level Up
                    StartCoroutine(SetLevelSliderValue(1.0f, 0.2f));
                    var button = levelSlider.transform.parent.Find("Image_Button");
                    levelSlider.gameObject.SetActive(false);
                    button.gameObject.SetActive(true);
                    var ev = ReferencePool.Acquire<SendToGuideSystemEvent>();
                    ev.Type = GuideEventType.PlayerCanLevelUP;
                    GameEntry.Event.Fire(this, ev);
                }
                else
                {
                    if (score == 0)
                    {
                        levelSlider.value = 0.0f;
                    }
                    else
                    {
                        // Targets with Length() above 26 are compared by their leading digits
                        // instead of through decimal. When the score's length is more than 3 below
                        // the target's, the bar shows 0. Otherwise two leading score digits are
                        // divided by (2 + gap) leading target digits: a 30-digit target starting
                        // 4512 against a 28-digit score starting 12 gives 12 / 4512 ≈ 0.0027.
                        var tgLen = plUpgrade.Target.Length();
                        var fv = 0.0f;
                        if (tgLen > 26)
                        {
                            var scoreLen = score.Length();
                            if (tgLen - scoreLen > 3)
                            {
                                fv = 0;
                            }
                            else
                            {
                                var tgtStr = plUpgrade.Target.ToString();
                                var scoreStr = score.ToString();
                                tgtStr = tgtStr.Substring(0, 2 + (tgLen - scoreLen));
                                scoreStr = scoreStr.Substring(0, 2);
                                fv = float.Parse(scoreStr) / float.Parse(tgtStr);
                            }
                        }
                        else
                        {
                            // Shorter values are converted through their decimal strings and
                            // divided exactly before being cast to float.
                            decimal tgtValue = decimal.Parse(plUpgrade.Target.ToString());
                            decimal dv = decimal.Parse(score.ToString());
                            fv = (float) (dv / tgtValue);
                        }

                        StartCoroutine(SetLevelSliderValue(fv, 0.2f));
                    }
                }
            }
        }

        /// <summary>
        /// Resets the upgrade panels: the price texts are shown again and every Panel_Max is hidden
        /// before the Update methods run, since those methods only turn such parts on. It then
        /// replays the top frame and cancels any ad offer and scheduled delay.
        /// </summary>
        public void Clear()
        {
            CustomerUpgradePrice.gameObject.SetActive(true);
            var panelMax = CustomerButtonCont.transform.parent.Find("Panel_Max");
            panelMax.gameObject.SetActive(false);
            SpeedUpgradePriceText.gameObject.SetActive(true);
            panelMax = SpeedButtonCont.transform.parent.Find("Panel_Max");
            panelMax.gameObject.SetActive(false);
            PriceUpgradePriceText.gameObject.SetActive(true);
            panelMax = PriceButtonCont.transform.parent.Find("Panel_Max");
            panelMax.gameObject.SetActive(false);
            UpdateBurgerButton();
            UpdateSpeedButton();
            UpdateCustomerButton();
            UpdateButtonsStatus();

            var anim = ImgTopPanel.gameObject.GetComponent<DOTweenAnimation>();
            anim.DORewind();
            anim.DOPlayById("TopFrame_In");
            adTime = 0;
            RightAdCont.gameObject.SetActive(false);
            adTimeCnt = 0;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Each time the form comes back to the front, it rechecks whether the collection entrance
        /// should be shown.
        /// </summary>
        protected override void OnReveal()
        {
            base.OnReveal();
            ShowCollectionEntrance();
        }


        /// <summary>
        /// Drives the ad offer each frame. A delay is scheduled only when none is pending, the
        /// player level is above allowAdLevel, and the current level is the highest unlocked one.
        /// Once adTimeCnt passes the delay and the offer is hidden, it is shown and its progress
        /// drains while rightAdTicking is set.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            var playerLevel = GameEntry.PersistentData.GetPlayerLevel();
            var maxUnlockedLevel = GameEntry.PersistentData.GetMaxUnlockLevelId();
            if (playerLevel > allowAdLevel && adTime == 0 && GameEntry.PersistentData.GetCurrentLevel() == maxUnlockedLevel)
            {
                PrepareRightAd();
            }

            if (adTime != 0)
            {
                adTimeCnt += elapseSeconds;
            }

            // With adTime at 0 the counter is not advanced and stays at 0, so 0 > 0 is false and
            // no offer appears until a delay is scheduled.
            if (adTimeCnt > adTime && !RightAdCont.IsActive())
            {
                ShowRightAdButton();
            }

            if (RightAdProgress.fillAmount > 0.0f && rightAdTicking)
            {
                adDisTicker += elapseSeconds;
                // With rightAdDuration 10, after 5 seconds the fill is 0.5, which triggers the
                // one-time color change; at 10 seconds it reaches 0.
                RightAdProgress.fillAmount = Mathf.Lerp(1.0f, 0.0f, adDisTicker / rightAdDuration);
                if (RightAdProgress.fillAmount <= 0.5f && !BonusImageColorAnimFlag)
                {
                    BonusImageColorAnimFlag = true;
                    ShowBonusAdColorAnimation();
                }

                if (RightAdProgress.fillAmount <= 0.0f)
                {
                    // The offer slides out and both counters are zeroed, so the next frame that
                    // meets the conditions schedules a new delay.
                    DoBonusOut();
                    rightAdTicking = false;
                    RightAdButton.interactable = false;
                    adTimeCnt = 0;
                    adTime = 0;
                }
            }
        }

        /// <summary>
        /// Hides the container only when the "BonusAD_Out" tween completes, so the slide-out stays
        /// visible; the callback is set before the tween is played.
        /// </summary>
        private void DoBonusOut()
        {
            var anims = RightAdCont.gameObject.GetComponentsInChildren<DOTweenAnimation>();
            var anim = anims.FirstOrDefault(p => p.id == "BonusAD_Out");
            anim.tween.OnComplete(() =>
                                  {
                                      RightAdCont.gameObject.SetActive(false);
                                  });
            anim.DOPlayById("BonusAD_Out");
        }

        /// <summary>
        /// Picks the reward for a new offer from "Advertisement_Type" weights, read as
        /// "vip,burger". Random.Range(0, v + b + 1) returns 0 to v + b, and values up to v choose
        /// VIP; with the default 10 and 10, VIP gets 11 of the 21 outcomes.
        /// </summary>
        private void ShowRightAdButton()
        {
            var vipWeight = 10;
            var burgerWeight = 10;
            DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_Type");
            if (dr != null)
            {
                var lst = dr.Value.Split(',');
                vipWeight = int.Parse(lst[0]);
                burgerWeight = int.Parse(lst[1]);
            }

            var pick = UnityEngine.Random.Range(0, vipWeight + burgerWeight + 1);
            if (pick <= vipWeight)
            {
                vipBonus = true;
                ImgVipBonus.gameObject.SetActive(true);
                ImgBurgerBonus.gameObject.SetActive(false);
            }
            else
            {
                vipBonus = false;
                ImgVipBonus.gameObject.SetActive(false);
                ImgBurgerBonus.gameObject.SetActive(true);
            }

            RightAdCont.gameObject.SetActive(true);
            // The button is made clickable again because OnUpdate disabled it when the previous
            // offer ran out.
            RightAdButton.interactable = true;
            DoBonusAd_In();
        }

        /// <summary>
        /// Plays "Color_Change" on whichever bonus image is currently shown.
        /// </summary>
        private void ShowBonusAdColorAnimation()
        {
            if (vipBonus)
            {
                var anim = ImgVipBonus.gameObject.GetComponent<DOTweenAnimation>();
                anim.DOPlayById("Color_Change");
            }
            else
            {
                var anim = ImgBurgerBonus.gameObject.GetComponent<DOTweenAnimation>();
                anim.DOPlayById("Color_Change");
            }
        }

        /// <summary>
        /// Resets the color flag and the full progress bar, rewinds every tween in the container,
        /// and plays the entry tween. Draining starts through the OnPlay callback, so the countdown
        /// begins when the tween actually plays.
        /// </summary>
        private void DoBonusAd_In()
        {
            this.BonusImageColorAnimFlag = false;
            RightAdProgress.fillAmount = 1.0f;
            var anims = RightAdCont.gameObject.GetComponentsInChildren<DOTweenAnimation>();
            foreach (var item in anims)
            {
                item.DORewind();
            }

            var anim = anims.FirstOrDefault(p => p.id == "BonusAD_In");
            anim.tween.OnPlay(() =>
                              {
                                  rightAdTicking = true;
                                  adDisTicker = 0;
                              });
            anim.DOPlayById("BonusAD_In");
        }
        
        /// <summary>
        /// Removes exactly the five handlers subscribed in OnOpen.
        /// </summary>
        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            GameEntry.Event.Unsubscribe(AdEarningEvent.EventId, OnGetAdEarning);
            GameEntry.Event.Unsubscribe(GiftBoughtEvent.EventId, OnGiftBought);
            GameEntry.Event.Unsubscribe(CommonEvent.EventId, _OnCommonEvent);
            GameEntry.Event.Unsubscribe(AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
            GameEntry.Event.Unsubscribe(BossChallengeEvent.EventId, OnBossChallengeEvent);
        }

        /// <summary>
        /// Updates the boss overlay from challenge events. TimeInit carries the total seconds as an
        /// int. TimeTick carries a pair with the elapsed time as a float (First) and the total as
        /// an int (Second), eased onto the timer bar as remaining / total. BossValueUpdate carries
        /// the progress as a BigInteger, subtracted from CurChallenge.Target.
        /// </summary>
        private void OnBossChallengeEvent(object sender, GameEventArgs e)
        {
            BossChallengeEvent evt = (BossChallengeEvent) e;
            if (evt.EventType == ChallengeEventType.TimeInit)
            {
                var time = (int) evt.ExtraData;
                BossTimeSlider.value = 1.0f;
                BossTimeText.text = ChallengeTime(time);
            }
            else if (evt.EventType == ChallengeEventType.TimeTick)
            {
                var pair = (Pair<float, int>) evt.ExtraData;
                BossTimeText.text = ChallengeTime(pair.Second, pair.First);
                // For example, 15 seconds elapsed of 60 gives 45 remaining and a bar target of
                // 0.75.
                var remaining = pair.Second - pair.First;
                StartCoroutine(UIExtension.SmoothValue(BossTimeSlider, remaining / pair.Second, 0.3f));
                // The warning tween plays once the bar reads 0.1 or less.
                if (BossTimeSlider.value <= 0.1f)
                {
                    var anim = BossTimeSlider.GetComponentInChildren<DOTweenAnimation>();
                    anim.DOPlayById("Time_Out");
                }

                // A remaining time within 0.000001 of zero counts as the end and plays the time-up
                // banner.
                if (Math.Abs(remaining) <= 0.000001f)
                {
                    var anim = TxtFinish.transform.parent.gameObject.GetComponentInChildren<DOTweenAnimation>();
                    anim.DOPlayById("TimeUp_Zoom");
                }
            }
            else if (evt.EventType == ChallengeEventType.BossValueUpdate)
            {
                BigInteger evtData = (BigInteger) evt.ExtraData;
                BigInteger value = CurChallenge.Target - evtData;
                // Progress beyond the target is clamped, so the text never shows a negative
                // remainder.
                if (value < 0)
                {
                    value = 0;
                }

                BossValueText.text = value.CustomString();
                StartCoroutine(UIExtension.SmoothValue(BossValueSlider, value.DivideFloatLessOne(CurChallenge.Target), 0.3f));
                if (BossValueSlider.value <= 0.1f)
                {
                    var anim = PanelBoss.transform.Find("Panel_Top_Data/Panel").GetComponent<DOTweenAnimation>();
                    anim.DOPlayById("Blood_Out");
                }
            }
        }

        /// <summary>
        /// Formats the challenge clock. With no tick yet, 90 seconds gives "01:30.00" and 45 gives
        /// "45". Once ticking, the whole seconds left are total minus the ceiling of the tick, and
        /// the hundredths are 100 minus the tick's fraction × 100: with 90 and 12.5 this gives
        /// "01:17.50". When the tick has reached the total, the hundredths are forced to 0.
        /// </summary>
        private string ChallengeTime(int seconds, float tick = 0)
        {
            if (tick < 0.001f)
            {
                int min = seconds / 60;
                int sec = seconds % 60;
                if (min > 0)
                {
                    return string.Format($"{min:D2}:{sec:D2}.{0:D2}");
                }
                else
                {
                    return string.Format($"{seconds:D2}");
                }
            }
            else
            {
                int showSec = (int) Math.Floor(tick);
                int st = seconds - (int) Math.Ceiling(tick);
                // Clamped so a tick past the total still shows 00 rather than a negative value.
                if (st < 0)
                {
                    st = 0;
                }

                int minute = st / 60;
                st %= 60;
                float ms = tick - showSec;
                int ims = (int) (100 - ms * 100);
                if (seconds - tick < 0.001f)
                {
                    ims = 0;
                }

                if (minute > 0)
                {
                    return string.Format($"{minute:D2}:{st:D2}.{ims:D2}");
                }
                else
                {
                    return string.Format($"{st:D2}.{ims:D2}");
                }
            }
        }

        public bool TaskTipShown()
        {
            return TaskTip.gameObject.activeSelf;
        }

        public void SwitchTaskTip(bool show)
        {
            TaskTip.gameObject.SetActive(show);
        }

        /// <summary>
        /// Applies level-gated UI. Scene, shop and achievement entries need level 5, income needs 4
        /// and tasks need 3; the boss group needs above 1. The upgrade buttons unlock at level 1
        /// and show a lock label below it. After unlocking, the guide animations and hands run
        /// until the property-upgrade step is passed, after which the containers' tweens are
        /// stopped.
        /// </summary>
        public void GuideRefreshUI()
        {
            int pl = GameEntry.PersistentData.GetPlayerLevel();
            TopButtonScene.gameObject.SetActive(pl >= 5);
            TopButtonTask.gameObject.SetActive(pl >= 3);
            TopButtonIncome.gameObject.SetActive(pl >= 4);
            TopButtonShop.gameObject.SetActive(pl >= 5);
            TopButtonAchievement.gameObject.SetActive(pl >= 5);
            BossButton.transform.parent.gameObject.SetActive(pl > 1);
            var priceLockText = PriceButtonCont.transform.parent.Find("Close_Image/Image_lock/Text").GetComponent<Text>();
            var speedLockText = SpeedButtonCont.transform.parent.Find("Close_Image/Image_lock/Text").GetComponent<Text>();
            var customerLockText = CustomerButtonCont.transform.parent.Find("Close_Image/Image_lock/Text").GetComponent<Text>();
            PriceButtonCont.gameObject.SetActive(pl >= 1);
            SpeedButtonCont.gameObject.SetActive(pl >= 1);
            CustomerButtonCont.gameObject.SetActive(pl >= 1);
            // Each lock text sits two levels below its "Close_Image" object, so the lock image is
            // reached through parent.parent.
            priceLockText.transform.parent.parent.gameObject.SetActive(pl < 1);
            speedLockText.transform.parent.parent.gameObject.SetActive(pl < 1);
            customerLockText.transform.parent.parent.gameObject.SetActive(pl < 1);
            if (pl < 1)
            {
                var fmt = LocalizeFormatHelper.GetLocalizedString("Level_LV");
                priceLockText.text = LocalizeFormatHelper.FormatValue(fmt, 1);
                speedLockText.text = LocalizeFormatHelper.FormatValue(fmt, 1);
                customerLockText.text = LocalizeFormatHelper.FormatValue(fmt, 1);
            }
            else if (!GuideInstance.Instance.HasPassGuide(GuideStepEnum.PropertyLevelUp))
            {
                // Index 0 is left null so the loop can run from 1 to 3 and pair each container
                // with its animation id.
                Transform[] trans = {null, PriceButtonCont.transform, SpeedButtonCont.transform, CustomerButtonCont.transform};
                string[] anims = {null, "Burger_Guide_Zoom0", "Speed_Guide_Zoom0", "Customer_Guide_Zoom0"};
                for (int i = 1; i <= 3; ++i)
                {
                    var anim = trans[i].GetComponent<DOTweenAnimation>();
                    // The id gets "1" appended, so the burger container plays
                    // "Burger_Guide_Zoom01".
                    anim.DOPlayById(anims[i] + "1");
                }

                Hand1.gameObject.SetActive(true);
                Hand1.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Guide_In").DORestartById("Guide_In");
                Hand2.gameObject.SetActive(true);
                Hand2.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Guide_In").DORestartById("Guide_In");
                Hand3.gameObject.SetActive(true);
                Hand3.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Guide_In").DORestartById("Guide_In");
            }
            else
            {
                Transform[] trans = {null, PriceButtonCont.transform, SpeedButtonCont.transform, CustomerButtonCont.transform};
                for (int i = 1; i <= 3; ++i)
                {
                    DOTweenAnimation[] anims = trans[i].GetComponents<DOTweenAnimation>();
                    for (int k = 0; k < anims.Length; ++k)
                    {
                        DOTweenAnimation anim = anims[k];
                        // Kill(true) completes the tween before killing it, and the onKill hook
                        // then rewinds it, returning the container to its start state.
                        anim.tween.onKill = () =>
                                            {
                                                anim.tween.Rewind(true);
                                            };
                        anim.tween.Kill(true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the achievement marker only while an unclaimed reward exists.
        /// </summary>
        private void _AchievementRefreshUI()
        {
            AchievementTipsImage.gameObject.SetActive(AchievementInstance.Instance.HasNewAchievementReward());
        }

        private void _OnCommonEvent(object sender, GameEventArgs e)
        {
            CommonEvent ce = e as CommonEvent;
            switch (ce.EventType)
            {
                case CommonEventType.PlayerLevelUpgrade:
                    // Reaching level 2 is when the boss group first appears, so the boss cooldown
                    // is started from that moment.
                    if (GameEntry.PersistentData.GetPlayerLevel() == 2)
                    {
                        GameEntry.PersistentData.SetPrevBossTime();
                        SetupCDMode();
                    }

                    GuideRefreshUI();
                    break;
            }
        }

        /// <summary>
        /// Both achievement event types only refresh the reward marker.
        /// </summary>
        private void _OnAchievementSystemEvent(object sender, GameEventArgs e)
        {
            AchievementSystemEvent ce = e as AchievementSystemEvent;
            switch (ce.Type)
            {
                case AchievementEventType.NewAchievementLevel:
                case AchievementEventType.RefreshAchievement:
                {
                    _AchievementRefreshUI();
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the right-ad result. Only a played GameFormRightAd grants the reward chosen by
        /// vipBonus: a VIP customer or an ad burger, each raising its persisted shown-count by one.
        /// The matching source and the player level are then sent to SDK statistics.
        /// </summary>
        void IAdSource.AdEvent(bool played, AdType adType)
        {
            if (adType == AdType.GameFormRightAd && played)
            { 
                var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                var ev = ReferencePool.Acquire<CommonEvent>();
                if (vipBonus)
                {
                    ev.EventType = CommonEventType.ShowVipCustomer;
                    var cnt = GameEntry.PersistentData.GetVipShownCount();
                    GameEntry.PersistentData.SetVipShownCount(cnt + 1);
                }
                else
                {
                    ev.EventType = CommonEventType.ShowAdvBurger;
                    var cnt = GameEntry.PersistentData.GetSuperBurgerShownCnt();
                    GameEntry.PersistentData.SetSuperBurgerShownCnt(cnt + 1);
                }

                GameEntry.Event.Fire(this, ev);
                if (vipBonus)
                {
                    sdkManager.RAdSource.source = "vip";
                }
                else
                {
                    sdkManager.RAdSource.source = "superBurger";
                }
                sdkManager.RAdSource.level = GameEntry.PersistentData.GetPlayerLevel();
                sdkManager.SendEvent(SDKStatisticsEventType.RewardAd);
            }
        }

        /// <summary>
        /// Shows either the boss cooldown or the start button. The cooldown length comes from
        /// "Challenge_ColdTime", default 300 seconds, printed as "05:00" when no boss time is
        /// stored. Past the cooldown, the start button shows; otherwise a countdown coroutine
        /// starts, replacing any running one.
        /// </summary>
        public void SetupCDMode()
        {
            var prevBossTime = GameEntry.PersistentData.GetPrevBossTime();
            
            int CDTime = 300;
            DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Challenge_ColdTime");
            if (dr != null)
            {
                CDTime = int.Parse(dr.Value);
            }

            // Measured from the stored previous boss time; this value is used only when such a
            // time exists.
            double diff = (DateTime.Now - prevBossTime).TotalSeconds;

            if (!GameEntry.PersistentData.HasBossTime())
            {
                BtnBossCD.SetActive(true);
                BtnBossStart.SetActive(false);
                TxtBossCD.text = $"{CDTime / 60:D2}:{CDTime % 60:D2}";
            }
            else if (diff > CDTime)
            {
                BtnBossCD.SetActive(false);
                BtnBossStart.SetActive(true);
            }
            else
            {
                BtnBossCD.SetActive(true);
                BtnBossStart.SetActive(false);
                if (CountDownCoroutine != null)
                {
                    StopCoroutine(CountDownCoroutine);
                }

                CountDownCoroutine = StartCoroutine(CDTimeCo(CDTime));
            }
        }

        /// <summary>
        /// Counts the boss cooldown down from the previous boss time, recomputed from DateTime.Now
        /// each frame; for example, 300 seconds with 75 elapsed shows "03:45". When it runs out,
        /// the start button replaces the cooldown.
        /// </summary>
        private IEnumerator CDTimeCo(int seconds)
        {
            int diff = (int) (DateTime.Now - GameEntry.PersistentData.GetPrevBossTime()).TotalSeconds;
            diff = seconds - diff;
            while (diff > 0)
            {
                TxtBossCD.text = $"{diff / 60:D2}:{diff % 60:D2}";
                diff = seconds - (int) (DateTime.Now - GameEntry.PersistentData.GetPrevBossTime()).TotalSeconds;
                yield return new WaitForEndOfFrame();
            }

            BtnBossCD.SetActive(false);
            BtnBossStart.SetActive(true);
            yield break;
        }

        /// <summary>
        /// Shows the collection entrance when any DRScene row has a positive previous-boss id,
        /// stopping at the first one found.
        /// </summary>
        private void ShowCollectionEntrance()
        {
            bool bossBeaten = false;
            IDataTable<DRScene> table = GameEntry.DataTable.GetDataTable<DRScene>();
            foreach (var dr in table)
            {
                var prevBossId = GameEntry.PersistentData.GetPrevBossId(dr.Id);
                if (prevBossId > 0)
                {
                    bossBeaten = true;
                    break;
                }
            }

            BtnCollection.SetActive(bossBeaten);
        }

        /// <summary>
        /// Opens the collection form; it is not wired in this class, so the entrance button invokes
        /// it by its own binding.
        /// </summary>
        public void OnCollectionClicked()
        {
            GameEntry.UI.OpenUIForm(UIFormId.CollectionForm);
        }
    }
}
