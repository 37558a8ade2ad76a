/*
 * Presents the current challenge's boss. On open it loads the boss shade and boss prefabs
 * asynchronously into their containers, plays the shadow-in tween and sets the localized boss
 * name. OnBossShrinkCompleted closes the form and then fires a BossShowEvent marking the animation
 * as complete. OnClose rewinds every tween and destroys both instances.
 */
using System.Linq;
using DG.Tweening;
using GameFramework;
using GameFramework.Resource;
using GameFramework.UI;
using BurgerIdle;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class BossShowForm : UGuiForm
    {
        public Transform BossShadeContainer;
        public Transform BossContainer;
        public Text TxtBossName;

        GameObject DynShade;
        GameObject DynBoss;
        
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            var challenge = DRChallenge.CurrentChallenge();
            
            // The shade and the boss are separate prefabs loaded in parallel, so either callback
            // may finish first.
            var bossShade = challenge.GetBossShadePrefab();
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets(bossShade), typeof(GameObject), new LoadAssetCallbacks(
                (assetName, asset, duration, data) =>
                {
                    // Both instances are destroyed in OnClose, so the next open does not stack
                    // another copy in the containers.
                    DynShade = Instantiate(asset as GameObject, BossShadeContainer);                   
                }));
            
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets(challenge.UIPrefab), typeof(GameObject), new LoadAssetCallbacks(
                (assetName, asset, duration, data) =>
                {
                    DynBoss = Instantiate(asset as GameObject, BossContainer);
                }));
            
             var doTweenAni = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_In");
             doTweenAni.DOPlayById("Shadow_In");

            // BossName is used as a localization key, not shown directly.
            TxtBossName.text =LocalizeFormatHelper.GetLocalizedString(challenge.BossName) ;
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
            // Passing true includes inactive children, so every tween is reset for the next open.
            var doTweenAnis = GetComponentsInChildren<DOTweenAnimation>(true);
            foreach (var doTweenAni in doTweenAnis)
            {
                doTweenAni.DORewind();
            }

            if (DynShade != null)
            {
                Destroy(DynShade);
            }
            if (DynBoss != null)
            {
                Destroy(DynBoss);
            }
        }

        /// <summary>
        /// Closes first and then fires BossAnimationCompleted, so listeners run after the form has
        /// closed.
        /// </summary>
        public void OnBossShrinkCompleted()
        {
            Close();
            
            BossShowEvent bossEvent = ReferencePool.Acquire<BossShowEvent>();
            bossEvent.EventType = BossShowType.BossAnimationCompleted;
            GameEntry.Event.Fire(this, bossEvent);
        }
    }
}
