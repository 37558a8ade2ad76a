/*
 * A boss customer that attaches to a parent entity, plays a VIP entrance tween and adds up the
 * coin value of the burgers it receives toward its challenge target. OnShow has to run first,
 * because it sets Challenge, which every animation and scoring method reads. Each burger raises
 * the running total and fires it in a BossChallengeEvent. Stop freezes scoring. Final bosses play
 * legacy Animation clips named in the challenge row, and other bosses use DOTween animations.
 * OnHide rewinds tweens and hides face objects so the entity can be shown again.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.Events;

namespace BurgerIdle
{
    public class Boss : Person
    {
        private DRChallenge Challenge;
        private BigInteger gotValue;
        private bool stopFlag = false;
        public DRChallenge GetChallenge() { return Challenge; }
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);
            // Reset on every show because the same entity can be hidden and shown again with a new
            // challenge.
            stopFlag = false;
            gotValue = 0;
            var data = (BossData)userData;
            Challenge = data.DRChallenge;
            GameEntry.Entity.AttachEntity(Id, data.ParentId);
            // The entrance depends on a child DOTweenAnimation whose id is VIP_In.
            var tweenAnimation = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "VIP_In");
            // The delegate is kept in a field so OnHide can remove this exact instance from
            // onPlay.
            PlayVipIn = () => { FireCustomAnimationEvent(CustomerAnimationEvent.AnimationType.In, CustomerAnimationEvent.AnimationState.Playing); };
            // Clears listeners left from an earlier show so the animation event fires once per
            // play.
            tweenAnimation.onPlay.RemoveAllListeners();
            tweenAnimation.onPlay.AddListener(PlayVipIn);
            // DOTween's OnComplete replaces the tween's completion callback, so after the entrance
            // only this handler runs. It fires CustomerReadyEvent and then BossShowEvent, in that
            // order.
            tweenAnimation.tween.OnComplete(() =>
            {
                var evt = ReferencePool.Acquire<CustomerReadyEvent>();
                GameEntry.Event.Fire(this, evt);
                var evtBossShow = ReferencePool.Acquire<BossShowEvent>();
                evtBossShow.EventType = BossShowType.BossShown;
                GameEntry.Event.Fire(this, evtBossShow);
            });
            // Restarts from the start so a reused entity plays the full entrance again.
            tweenAnimation.DORestartById("VIP_In");
            if (Challenge.FinalBoss)
            {
                var anim = GetComponent<Animation>();
                anim.PlayQueued(Challenge.ResetAnimation);
            }
        }
        private void FireCustomAnimationEvent(CustomerAnimationEvent.AnimationType type, CustomerAnimationEvent.AnimationState state)
        {
            var evt = ReferencePool.Acquire<CustomerAnimationEvent>();
            evt.Type = type;
            evt.State = state;
            evt.Customer = this;
            GameEntry.Event.Fire(this, evt);
        }
        private UnityAction PlayVipIn;
        public void PlayWinAnimation()
        {
            // Only final bosses react here; for other bosses this method does nothing.
            if (Challenge.FinalBoss)
            {
                var anim = GetComponent<Animation>();
                if (anim.IsPlaying(Challenge.WinAnimation))
                {
                    // Stopping the running copy first keeps PlayQueued from waiting for it to
                    // finish, so a repeat starts right away.
                    anim.Stop(Challenge.WinAnimation);
                }
                anim.PlayQueued(Challenge.WinAnimation);
            }
        }
        public void PlayLoseAnimation()
        {
            if (Challenge.FinalBoss)
            {
                var anim = GetComponent<Animation>();
                if (anim.IsPlaying(Challenge.LoseAnimation))
                {
                    anim.Stop(Challenge.LoseAnimation);
                }
                anim.PlayQueued(Challenge.LoseAnimation);
                var effect = GetComponentsInChildren<ParticleSystem>().FirstOrDefault(p => p.name == "P_stars_looping");
                effect.Play();
            }
            else
            {
                // Looks only on this object, not its children, which differs from the VIP_In
                // lookup.
                var tweenAnimation = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Lose");
                tweenAnimation.DORestartById("Lose");
            }
        }
        public void Stop()
        {
            stopFlag = true;
        }
        public override void GotAnBurger(DRBurger burger, bool isGolden)
        {
            // After Stop, burgers add nothing and fire no events.
            if (stopFlag) return;
            if (Challenge.FinalBoss)
            {
                var anim = GetComponent<Animation>();
                if (anim.IsPlaying(Challenge.EatAnimation))
                {
                    anim.Stop(Challenge.EatAnimation);
                }
                anim.PlayQueued(Challenge.EatAnimation);
            }
            // The golden check comes first, so a golden advertisement burger is scored as golden.
            if (isGolden)
            {
                // Default ratio, used when the data table has no GoldenBurger row.
                var ratio = 2.0m;
                var param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow((p) => p.Name == "GoldenBurger");
                if (param != null)
                {
                    ratio = decimal.Parse(param.Value, CultureInfo.InvariantCulture);
                }
                // Scaling by 1000 keeps three decimal places in integer math. For example, a ratio
                // of 2.5 and a price of 400 give 2500 × 400 / 1000 = 1000. Any digits past the
                // third decimal are dropped.
                var extra = (BigInteger)(int)(ratio * 1000) * burger.BurgerPrice() / 1000;
                gotValue += extra;
            }
            else if (burger.IsAdvBurger == 1)
            {
                gotValue += BurgerUtility.AdvBurgerCoin();
            }
            else
            {
                gotValue += burger.BurgerPrice();
            }
            var evt = ReferencePool.Acquire<BossChallengeEvent>();
            evt.EventType = ChallengeEventType.BossValueUpdate;
            evt.ExtraData = gotValue;
            GameEntry.Event.Fire(this, evt);
            // This fires on every burger once the total reaches the target, not only on the first
            // crossing, until Stop is called.
            if (gotValue >= Challenge.Target)
            {
                var evtFinished = ReferencePool.Acquire<CommonEvent>();
                evtFinished.EventType = CommonEventType.ChallengeFinished;
                GameEntry.Event.Fire(this, evtFinished);
            }
        }

        public override bool IsBoss() => true;

        public override bool GotEnough()
        {
            // Uses the same comparison as the ChallengeFinished check, so both agree.
            return gotValue >= Challenge.Target;
        }

        protected override void OnHide(object userData)
        {
            base.OnHide(userData);
            // Paths are relative to this transform, and any object that is not found is skipped.
            var fireL = transform.Find("Head/Face/Eye/Fire_L");
            if (fireL != null) fireL.gameObject.SetActive(false);
            var fireR = transform.Find("Head/Face/Eye/Fire_R");
            if (fireR != null) fireR.gameObject.SetActive(false);
            var failFace = transform.Find("Head/Face/Mouth/Lose");
            if (failFace != null) failFace.gameObject.SetActive(false);
            var tweenAnimations = GetComponentsInChildren<DOTweenAnimation>();
            foreach (var tweenAnimation in tweenAnimations)
            {
                // Puts every tween back at its starting state for the next show.
                tweenAnimation.DORewind();
                if (tweenAnimation.id == "VIP_In" && PlayVipIn != null)
                {
                    tweenAnimation.onPlay.RemoveListener(PlayVipIn);
                }
            }
        }
    }
}
