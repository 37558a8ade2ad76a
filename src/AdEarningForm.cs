/*
 * Shows and extends a timed earning boost that is granted by watching a rewarded ad. On open it
 * reads the seconds added per ad and the cap from the parameter table. It then draws the remaining
 * boost time from the persisted earning record as a slider fraction and an mm:ss countdown. Until
 * the PlayerToAd guide step is passed, the ad button grants the boost at once; after that it asks
 * the SDK manager to play a reward video. The result of that video comes back through
 * IAdSource.AdEvent, which stores the boost, redraws, and fires the earning, achievement and
 * statistics events.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using GameFramework.Localization;
using GameFramework.Resource;
using GameFramework.UI;
using BurgerIdle;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BurgerIdle
{
    public class AdEarningForm : UGuiForm, IAdSource
    {
        [SerializeField] private Slider Slider;
        [SerializeField] private Text CounterDownText;
        [SerializeField] private Button AdButton;
        [SerializeField] private Text AddTimeText;
        [SerializeField] private Button CloseButton;

        /// <summary>
        /// Seconds added per grant, read from the Advertisement_Multiple_Add parameter on every
        /// open. It is also shown in the add-time text and sent to the achievement event in whole
        /// minutes.
        /// </summary>
        private int mAddSeconds;
        /// <summary>
        /// Cap read from Advertisement_Multiple_Max; the slider shows the remaining seconds as a
        /// fraction of this value.
        /// </summary>
        private int mMaxAddSec;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // The guide-open event waits until the shadow-in tween completes, so the guide system
            // acts on a fully shown form and receives the form itself as data.
            DOTweenAnimation doTweenAni = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_In");
            doTweenAni.DOPlayById("Shadow_In");
            doTweenAni.tween.OnComplete(() =>
            {
                SendToGuideSystemEvent toGuideSystemEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
                toGuideSystemEvent.Type = GuideEventType.AdFormOpen;
                toGuideSystemEvent.Data = this;
                GameEntry.Event.Fire(this,toGuideSystemEvent);
            });
            // OnOpen runs on every open, so the old listeners are cleared first; otherwise each
            // reopen would stack another handler and fire the close event several times.
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                SendToGuideSystemEvent toGuideSystemEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
                toGuideSystemEvent.Type = GuideEventType.AdFormClose;
                GameEntry.Event.Fire(this,toGuideSystemEvent);
                AnimateClose();
            });
            
            
            string text = LocalizeFormatHelper.GetLocalizedString("Income_Des");

            // Both parameters are parsed on every open, so a changed table value takes effect the
            // next time the form opens.
            DRParam param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_Multiple_Add");
            mAddSeconds = int.Parse(param.Value);

            param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_Multiple_Max");
            mMaxAddSec = int.Parse(param.Value);
            
            // The localized Income_Des text is a format string filled with the per-ad seconds.
            AddTimeText.text = LocalizeFormatHelper.FormatValue(text, mAddSeconds);

            // Shows either the guide text or the ad icon on the ad button, depending on whether
            // PlayerToAd has been passed.
            RefreshGuideUI();
            
            UpdateUI();
            
            AdButton.onClick.RemoveAllListeners();
            AdButton.onClick.AddListener(() =>
            {
                // Once the guide step is passed, the boost is granted only after the video plays,
                // in AdEvent. Before that, a tap grants it immediately and sends none of the
                // statistics or achievement events that AdEvent sends.
                if (GuideInstance.Instance.HasPassGuide(GuideStepEnum.PlayerToAd))
                {
                    NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                    sdkManager.ShowRewardVideo(this, AdType.AdEarning);
                }
                else
                {
                    // force hides the guide text and shows the ad icon whatever the guide state
                    // currently says.
                    RefreshGuideUI(true);
                    GameEntry.PersistentData.SetAdEarning(mAddSeconds, mMaxAddSec);
                    UpdateUI();
                    AdEarningEvent ev = ReferencePool.Acquire<AdEarningEvent>();
                    GameEntry.Event.Fire(this, ev);
                }
            });
        }

        /// <summary>
        /// Looks up the button's Text_Guide and Image children by name on each call, so renaming
        /// either child in the prefab breaks this lookup.
        /// </summary>
        private void RefreshGuideUI(bool force = false)
        {
            bool passedAdGuide = GuideInstance.Instance.HasPassGuide(GuideStepEnum.PlayerToAd);
            var guideTextObj = AdButton.transform.Find("Text_Guide");
            var adImageObj = AdButton.transform.Find("Image");
            if(force)
            {
                guideTextObj.gameObject.SetActive(false);
                adImageObj.gameObject.SetActive(true);
            }
            else
            {
                guideTextObj.gameObject.SetActive(!passedAdGuide);
                adImageObj.gameObject.SetActive(passedAdGuide);
            }
        }

        /// <summary>
        /// Reads the persisted record with First as the duration in seconds and Second as the start
        /// time. The boost is active while the time since the start is under the duration; with no
        /// record there is no boost.
        /// </summary>
        private bool UnderEarning()
        {
            ObjectPair earning = GameEntry.PersistentData.GetAdEarning();
            if (earning != null)
            {
                var date = (DateTime)earning.Second;
                var duration = (int)earning.First;
                var span = DateTime.Now - date;
                if (span.TotalSeconds < duration)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Redraws from the persisted record rather than from fields, so it reflects the latest
        /// grant. Example: duration 1800, 600.4 s elapsed, cap 3600 gives slider (1800 − 600.4) /
        /// 3600 ≈ 0.333 and remaining 1800 − 600 = 1200, shown as "20:00".
        /// </summary>
        private void UpdateUI()
        {
            ObjectPair earning = GameEntry.PersistentData.GetAdEarning();
            if (earning != null)
            {
                var date = (DateTime)earning.Second;
                var duration = (int)earning.First;
                var span = DateTime.Now - date;

                if (span.TotalSeconds < duration)
                {
                    Slider.value = (duration - (float)span.TotalSeconds) / mMaxAddSec;
                    int totalseconds = duration - (int) span.TotalSeconds;
                    CounterDownText.text = $"{totalseconds/60:D2}:{totalseconds%60:D2}";
                    // Stop and start both use the name string, and Unity's StopCoroutine(string)
                    // only stops coroutines started with the string overload. Both calls must stay
                    // string-based, or a second countdown would run alongside the first.
                    StopCoroutine("CounterDownCo");
                    StartCoroutine("CounterDownCo", totalseconds);
                }
                else
                {
                    Slider.value = 0;
                    CounterDownText.text = "00:00";
                }
            }
            else
            {
                CounterDownText.text = "00:00";
                Slider.value = 0;
            }
        }

        /// <summary>
        /// Counts down once per WaitForSeconds(1), which follows scaled game time, so the countdown
        /// can drift from the real clock; UpdateUI resyncs it from the record on each grant. D2 is
        /// a minimum width, so 100 minutes or more show three digits.
        /// </summary>
        private IEnumerator CounterDownCo(int duration)
        {
            var n = duration;
            while (n > 0)
            {
                Slider.value = (float)n / mMaxAddSec;
                CounterDownText.text = $"{n/60:D2}:{n%60:D2}";
                n--;
                yield return new WaitForSeconds(1);
            }
            Slider.value = 0;
            CounterDownText.text = "00:00";
        }

        /// <summary>
        /// Close is attached to the Frame_Out tween's completion before the tween plays, so the
        /// form closes only when the exit animation ends.
        /// </summary>
        private void AnimateClose()
        {
            var doTweenAni = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_Out");
            doTweenAni.tween.OnComplete(() =>
            {
                Close();
            });
            doTweenAni.DOPlayById("Frame_Out");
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
        /// Rewinds the tweens on active children so the next open starts them from their first
        /// frame.
        /// </summary>
        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            var doTweenAnis = GetComponentsInChildren<DOTweenAnimation>();
            foreach (var doTweenAni in doTweenAnis)
            {
                doTweenAni.DORewind();
            }
        }
        
        /// <summary>
        /// Acts only when an AdEarning video was played; an unplayed video or another ad type
        /// changes nothing.
        /// </summary>
        void IAdSource.AdEvent(bool played, AdType adType)
        {
            if(adType == AdType.AdEarning)
            {
                if(played)
                {
                    var sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                    // Checked before SetAdEarning, so the statistics status records whether the
                    // boost was already running when the ad finished (1) or not (0).
                    bool wasUnder = UnderEarning();
                    sdkManager.EarningAD.status = wasUnder ? 1 : 0;
                    sdkManager.SendEvent(SDKStatisticsEventType.EarningAD);

                    // Stores the grant with the per-ad seconds and the cap, then redraws, which
                    // restarts the countdown from the new record.
                    GameEntry.PersistentData.SetAdEarning(mAddSeconds, mMaxAddSec);
                    UpdateUI();
                    AdEarningEvent ev = ReferencePool.Acquire<AdEarningEvent>();
                    GameEntry.Event.Fire(this, ev);

                    AchievementSystemEvent achievementEvent = ReferencePool.Acquire<AchievementSystemEvent>();
                    achievementEvent.Type = AchievementEventType.EarningAdded;
                    // The second item is the grant in whole minutes by integer division: 1800 s
                    // gives 30, and 90 s gives 1.
                    achievementEvent.Data = new Pair<int, int>(2, mAddSeconds / 60);
                    GameEntry.Event.Fire(this, achievementEvent);

                    // The reward-ad statistics event carries this source string and the current
                    // player level.
                    sdkManager.RAdSource.source = "earning2xAD";
                    sdkManager.RAdSource.level = GameEntry.PersistentData.GetPlayerLevel();
                    sdkManager.SendEvent(SDKStatisticsEventType.RewardAd);
                }
            }
        }
    }
}
