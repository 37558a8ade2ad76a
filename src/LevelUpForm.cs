/*
 * Shows a level-up popup for the level stored in persistent data, with that level's coin reward
 * from the DRPlayerLevel table rolling up from zero once the frame tween plays. The close button
 * credits the plain reward. A watched reward ad reports back through AdEvent and credits the
 * reward times a factor from the DRParam table. Both paths call SendEvent, then AnimationClose
 * removes the button listeners and closes the form when the shadow-out tween completes. OnClose
 * restores the level text templates and rewinds every tween for the next open.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class LevelUpForm : UGuiForm, IAdSource
    {
        [SerializeField]
        private Text OldLevel;

        [SerializeField]
        private Text NewLevel;

        [SerializeField]
        private Button AdButton;

        [SerializeField]
        private Button CloseButton;

        [SerializeField]
        private Text FacText;

        [SerializeField]
        private Text RewardText;

        /// <summary>
        /// Both fields keep the level texts as authored in the prefab and use them as format
        /// templates; OnClose writes them back so the next open formats the template, not the
        /// previous numbers.
        /// </summary>
        private string oldFormat;
        private string newFormat;
        /// <summary>
        /// Set in OnOpen and read later by RollCoinTextCo and AdEvent.
        /// </summary>
        private BigInteger reward;

        
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);      
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            PlaySound(Constant.Sound.LevelUp);

            DOTweenAnimation[] animations = GetComponentsInChildren<DOTweenAnimation>();
            DOTweenAnimation shadowIn = animations.FirstOrDefault(p => p.id == "Shadow_In");
            DOTweenAnimation frameIn = animations.FirstOrDefault(p => p.id == "Frame_In");

            RewardText.text = "0";
            // The roll is hooked to the frame-in tween's start, so the count begins when the frame
            // appears, not when the form opens.
            frameIn.tween.OnPlay(() =>
            {
                StartCoroutine(RollCoinTextCo(0.3f));
            });

            shadowIn.DOPlayById("Shadow_In");

            oldFormat = OldLevel.text;
            newFormat = NewLevel.text;

            int level = GameEntry.PersistentData.GetPlayerLevel();
            DRPlayerLevel playerLevel = GameEntry.DataTable.GetDataTable<DRPlayerLevel>().GetDataRow(p => p.Id == level);

            // With a stored level of 5, the texts show 4 as the old level and 5 as the new.
            OldLevel.text = LocalizeFormatHelper.FormatValue(oldFormat, level - 1);
            NewLevel.text = LocalizeFormatHelper.FormatValue(newFormat, level);

            reward = playerLevel.Reward;

            // Clearing first keeps repeated opens of the same instance from stacking handlers that
            // would credit coins more than once per tap.
            AdButton.onClick.RemoveAllListeners();
            AdButton.onClick.AddListener(() =>
            {
                GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap);

                NORTETECManager manager = Global.SDKManager.GetComponent<NORTETECManager>();
                // This form is passed as the ad source, so the result of the ad comes back later
                // through AdEvent.
                manager.ShowRewardVideo(this, AdType.LevelUp);

                manager.RAdSource.source = "levelup";
                manager.RAdSource.level =  GameEntry.PersistentData.GetPlayerLevel();
                manager.SendEvent(SDKStatisticsEventType.RewardAd);
                
            });

            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap);
                
                BigInteger count = GameEntry.PersistentData.GetCoinCount();
                PlaySound(Constant.Sound.GotCoin);
                GameEntry.PersistentData.SetCoinCount(count + playerLevel.Reward);

                SendEvent(false);
                AnimationClose();
            });

            // Shows the ad multiplier, for example "x3" when no table row overrides it.
            FacText.text = string.Format("x{0}", MultipleFac());
        }

        /// <summary>
        /// After a fixed 0.3 s wait, each frame shows reward times a whole percentage of elapsed
        /// time; with reward 250 at half the duration, value is 50 and the text shows 125. The
        /// exact reward is set after the loop, and only then does the close button play its
        /// Button_In tween.
        /// </summary>
        private IEnumerator RollCoinTextCo(float duration)
        {
            yield return new WaitForSeconds(0.3f);
            float time = 0;

            while (time < duration)
            {
                time += Time.deltaTime;
                int value = (int)(Mathf.Lerp(0, 1, time / duration) * 100);
                BigInteger currentValue = reward * value / 100;
                RewardText.text = currentValue.CustomString();
                yield return new WaitForEndOfFrame();
            }

            RewardText.text = reward.CustomString();
            DOTweenAnimation buttonIn = CloseButton.GetComponent<DOTweenAnimation>();
            buttonIn.DOPlayById("Button_In");
        }

        /// <summary>
        /// adShown sets the event's ExtraData flag and sends multiple_type 3 for an ad payout or 1
        /// for a plain close.
        /// </summary>
        private void SendEvent(bool adShown)
        {
            CommonEvent commonEvent = ReferencePool.Acquire<CommonEvent>();
            if (adShown)
            {
                commonEvent.ExtraData = true;
            }
            else
                commonEvent.ExtraData = false;

            commonEvent.EventType = CommonEventType.GotLevelBonus;
            GameEntry.Event.Fire(this, commonEvent);

            NORTETECManager manager = Global.SDKManager.GetComponent<NORTETECManager>();
            manager.PlayerLevelupObj.level = GameEntry.PersistentData.GetPlayerLevel();
            manager.PlayerLevelupObj.multiple_type = adShown ? 3 : 1;
            manager.SendEvent(SDKStatisticsEventType.PlayerLevelUp);
        }

        /// <summary>
        /// Listeners are removed before the close animation so neither button can pay out again.
        /// Close runs when Shadow_Out completes, while this method itself starts only Frame_Out.
        /// </summary>
        private void AnimationClose()
        {
            CloseButton.onClick.RemoveAllListeners();
            AdButton.onClick.RemoveAllListeners();
            DOTweenAnimation[] animations = GetComponentsInChildren<DOTweenAnimation>();
            DOTweenAnimation shadowOut = animations.FirstOrDefault(p => p.id == "Shadow_Out");
            shadowOut.tween.OnComplete(() =>
            {
                Close();
            });

            DOTweenAnimation frameOut = animations.FirstOrDefault(p => p.id == "Frame_Out");
            frameOut.DOPlayById("Frame_Out");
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

        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            DOTweenAnimation[] animations = GetComponentsInChildren<DOTweenAnimation>();
            OldLevel.text = oldFormat;
            NewLevel.text = newFormat;
            foreach (DOTweenAnimation animation in animations)
            {
                animation.DORewind();
            }
        }

        /// <summary>
        /// Defaults to 3, and the Advertisement_LevelUp row's Value replaces it when present;
        /// int.Parse throws if that Value is not an integer.
        /// </summary>
        private int MultipleFac()
		{
            int fac = 3;
            DRParam r = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_LevelUp");
            if (r != null)
			{
                fac = int.Parse(r.Value);
			}

            return fac;
		}

        /// <summary>
        /// Callbacks for an unplayed ad or another ad type are ignored. With reward 100, factor 3
        /// and a balance of 1000, the new balance is 1300.
        /// </summary>
        public void AdEvent(bool played, AdType adType)
		{
            if (played && adType == AdType.LevelUp)
			{
                int fac = MultipleFac();
                BigInteger count = GameEntry.PersistentData.GetCoinCount();
                PlaySound(Constant.Sound.GotCoin);
                GameEntry.PersistentData.SetCoinCount(reward * fac + count);
                SendEvent(true);

                AnimationClose();
            }
		}
    }
}
