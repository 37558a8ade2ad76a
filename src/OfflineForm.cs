/*
 * Shows the coins earned offline, received as a BigInteger through userData, rolling the text up
 * from zero once the frame tween plays. The close button credits the coins as they are. A watched
 * offline ad, reported back through AdEvent, credits them times a multiplier read from the DRParam
 * table at open. Both paths fire GotOfflineBonus and remove the button listeners before the
 * shadow-out tween closes the form. OnClose rewinds the tweens and clears Global.OfflineFormShown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using System.Collections;

namespace BurgerIdle
{
    public class OfflineForm : UGuiForm, IAdSource
    {
        [SerializeField]
        private Button AdButton;

        [SerializeField]
        private Button CloseButton;

        [SerializeField]
        private Text RewardText;

        [SerializeField]
        private Text TimesText;

        private BigInteger coins;
        /// <summary>
        /// Ad multiplier, set on each open and read by AdEvent.
        /// </summary>
        private int times = 0;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            DOTweenAnimation[] animations = GetComponentsInChildren<DOTweenAnimation>();
            DOTweenAnimation shadowIn = animations.FirstOrDefault(p => p.id == "Shadow_In");
            DOTweenAnimation frameIn = animations.FirstOrDefault(p => p.id == "Frame_In");            

            RewardText.text = "0";
            frameIn.tween.OnPlay(() =>
            {
                StartCoroutine(RollCoinTextCo(0.3f));
            });
            shadowIn.DOPlayById("Shadow_In");

            // The cast throws unless userData holds a BigInteger.
            coins = (BigInteger)userData;

            AdButton.onClick.RemoveAllListeners();
            AdButton.onClick.AddListener(() =>
            {
                GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap);

                NORTETECManager manager = Global.SDKManager.GetComponent<NORTETECManager>();

                manager.ShowRewardVideo(this, AdType.Offline);

                manager.RAdSource.source = "offline";
                manager.RAdSource.level = GameEntry.PersistentData.GetPlayerLevel();
                manager.SendEvent(SDKStatisticsEventType.RewardAd);                
            });

            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap);

                BigInteger count = GameEntry.PersistentData.GetCoinCount();
                PlaySound(Constant.Sound.GotCoin);
                GameEntry.PersistentData.SetCoinCount(coins + count);
                SendEvent();
                AnimationClose();
            });

            // The multiplier defaults to 3, and the Advertisement_Offline row replaces it when
            // present; a Value of "2" shows "x2", and a non-integer Value makes int.Parse throw.
            times = 3;
            DRParam dr = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_Offline");
            if (dr != null)
            {
                times = int.Parse(dr.Value);
            }
            TimesText.text = string.Format("x{0}", times);
        }

        /// <summary>
        /// Each frame shows coins times a whole elapsed percentage; 1000 coins at 30% shows 300.
        /// The exact total follows the loop, and then the close button animates in.
        /// </summary>
        private IEnumerator RollCoinTextCo(float duration)
        {
            yield return new WaitForSeconds(0.3f);

            float time = 0;
            while (time < duration)
            {
                time += Time.deltaTime;
                int value = (int)(Mathf.Lerp(0, 1, time / duration) * 100);
                BigInteger currentValue = coins * value / 100;
                RewardText.text = currentValue.CustomString();
                yield return new WaitForEndOfFrame();
            }

            RewardText.text = coins.CustomString();
            DOTweenAnimation buttonIn = CloseButton.GetComponent<DOTweenAnimation>();
            buttonIn.DOPlayById("Button_In");
        }

        private void SendEvent()
        {
            CommonEvent commonEvent = GameFramework.ReferencePool.Acquire<CommonEvent>();
            commonEvent.EventType = CommonEventType.GotOfflineBonus;
            GameEntry.Event.Fire(this, commonEvent);
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Removing the listeners first stops either button from crediting coins again while the
        /// close animation runs.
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
            foreach (DOTweenAnimation animation in animations)
            {
                animation.DORewind();
            }

            // This flag is cleared on every close, whichever path closed the form.
            Global.OfflineFormShown = false;
        }

        /// <summary>
        /// With 500 coins, multiplier 3 and a balance of 200, the new balance is 1700. Unlike the
        /// level-up form, the event carries no ad flag.
        /// </summary>
        public void AdEvent(bool played, AdType adType)
        {
            if (played && adType == AdType.Offline)
            {
                BigInteger count = GameEntry.PersistentData.GetCoinCount();
                PlaySound(Constant.Sound.GotCoin);
                GameEntry.PersistentData.SetCoinCount(coins * times + count);
                SendEvent();
                AnimationClose();
            }
        }
    }
}
