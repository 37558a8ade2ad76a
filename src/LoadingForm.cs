/*
 * Loading overlay that plays its Shadow_In tween and records itself in Global.LoadingForm on every
 * open. On close it rewinds every tween on its own GameObject, so the next open replays from the
 * start.
 */
using DG.Tweening;
using System.Linq;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{

    public class LoadingForm : UGuiForm
    {
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // GetComponents searches only this GameObject, not its children.
            DOTweenAnimation shadowIn = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id== "Shadow_In");
            shadowIn.DOPlayById("Shadow_In");
            // This global is set on every open and is not cleared by OnClose.
            Global.LoadingForm = this;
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
            DOTweenAnimation[] animations = GetComponents<DOTweenAnimation>();
            foreach(DOTweenAnimation animation in animations)
			{
                animation.DORewind();
			}
        }
    }
}
