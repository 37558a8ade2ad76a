/*
 * Pause dialog that plays its shadow-in tween on open and pauses the game only when the frame-in
 * tween completes. Resume and quit both go through AnimateClose, which plays Frame_Out and, when
 * Shadow_Out completes, closes the form and then runs a callback. Both callbacks resume the game,
 * and the quit callback also fires ChallengeOver. OnClose rewinds every tween, including those on
 * inactive children.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class PauseForm : UGuiForm
    {
        [SerializeField]
        private Button ResumeButton;

        [SerializeField]
        private Button QuiteButton;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // The shadow tween is looked up on this GameObject only, while the frame tween is
            // searched in the children as well.
            DOTweenAnimation shadowIn = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_In");
            DOTweenAnimation frameIn = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_In");
            frameIn.tween.OnComplete(() =>
            {
                GameEntry.Base.PauseGame();
            });
            shadowIn.DOPlayById("Shadow_In");
            ResumeButton.onClick.RemoveAllListeners();
            ResumeButton.onClick.AddListener(() =>
            {
                AnimateClose(() =>
                {
                    GameEntry.Base.ResumeGame();
                });
            });

            QuiteButton.onClick.RemoveAllListeners();
            QuiteButton.onClick.AddListener(() =>
            {
                AnimateClose(() =>
                {
                    // The game resumes before ChallengeOver fires, so its handlers run with the
                    // game unpaused.
                    GameEntry.Base.ResumeGame();
                    
                    CommonEvent commonEvent = GameFramework.ReferencePool.Acquire<CommonEvent>();
                    commonEvent.EventType = CommonEventType.ChallengeOver;
                    GameEntry.Event.Fire(this, commonEvent);
                });
            });
        }

        private void AnimateClose(System.Action callback)
        {
            DOTweenAnimation frameOut = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_Out");
            DOTweenAnimation shadowOut = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_Out");

            // DOTween keeps a single completion callback per tween, so each call replaces the one
            // set before rather than adding to it.
            shadowOut.tween.OnComplete(() =>
            {
                Close();
                callback();
            });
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
            // Passing true also rewinds tweens on inactive children.
            DOTweenAnimation[] animations = GetComponentsInChildren<DOTweenAnimation>(true);
            foreach (DOTweenAnimation animation in animations)
            {
                animation.DORewind();
            }
        }
    }
}
