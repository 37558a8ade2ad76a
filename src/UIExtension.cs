/*
 * Extension helpers for the UI: restarting DOTween animations on coin and diamond images,
 * coroutines that ease a CanvasGroup's alpha or a Slider's value over time, and UIComponent
 * wrappers addressed by form id. The form wrappers resolve the id through the DRUIForm data table
 * to an asset name via AssetUtility before querying, fetching or opening the form. The UIFormId
 * enum overloads cast to int and forward to the int overloads.
 */
using System.Collections;
using DG.Tweening;
using GameFramework.DataTable;
using GameFramework.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public static class UIExtension
    {

        /// <summary>
        /// 播放金币动画
        /// </summary>
        /// <param name="img"></param>
        /// <param name="animId"></param>
        public static void PlayCoinAnimation(this Image img, string animId)
        {
            // Requires a DOTweenAnimation on the same GameObject; DORestartById restarts only the
            // tweens whose id equals animId.
            DOTweenAnimation anim = img.GetComponent<DOTweenAnimation>();
            anim.DORestartById(animId);
        }

        /// <summary>
        /// 播放钻石动画
        /// </summary>
        /// <param name="img"></param>
        /// <param name="animId"></param>
        public static void PlayDiamondAnimation(this Image img, string animId)
        {
            DOTweenAnimation anim = img.GetComponent<DOTweenAnimation>();
            anim.DORestartById(animId);
        }

        /// <summary>
        /// 视图透明度过渡到指定透明度（一般从光遮罩渐变到暗遮罩）
        /// </summary>
        /// <param name="canvasGroup"></param>
        /// <param name="alpha"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static IEnumerator FadeToAlpha(this CanvasGroup canvasGroup, float alpha, float duration)
        {
            // Must run through StartCoroutine; each frame adds deltaTime and lerps from the
            // starting alpha. Example: going from 1 to 0 over 0.5 s, alpha is 0.5 after 0.25 s.
            // Mathf.Lerp clamps t, so the last frame's overshoot past duration does no harm.
            float time = 0;
            float originalAlpha = canvasGroup.alpha;
            while (time < duration)
            {
                time += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(originalAlpha, alpha, (time / duration));
                yield return new WaitForEndOfFrame();
            }
            // Covers a zero or negative duration, where the loop never runs and the target is
            // applied at once.
            canvasGroup.alpha = alpha;
        }

        /// <summary>
        /// 滚动条动画
        /// </summary>
        /// <param name="slider"></param>
        /// <param name="value"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static IEnumerator SmoothValue(this Slider slider, float value, float duration)
        {
            // Same frame-by-frame lerp as FadeToAlpha, applied to slider.value; each assignment
            // goes through the Slider's own clamping and change callback.
            float time = 0;
            float originalValue = slider.value;
            while (time < duration)
            {
                time += Time.deltaTime;
                slider.value = Mathf.Lerp(originalValue, value, (time / duration));
                yield return new WaitForEndOfFrame();
            }
            slider.value = value;
        }

        public static bool HasUIForm(this UIComponent uiComponent, UIFormId uiFormId, string uiGroupName = null)
        {
            return HasUIForm(uiComponent, (int)uiFormId, uiGroupName);
        }

        /// <summary>
        /// Returns false when the id has no DRUIForm row. With no group name the whole UIComponent
        /// is searched by asset name; with a name, a missing group also gives false.
        /// </summary>
        public static bool HasUIForm(this UIComponent uiComponent, int uiFormId, string uiGroupName = null)
        {
            IDataTable<DRUIForm> dtUIForm = GameEntry.DataTable.GetDataTable<DRUIForm>();
            DRUIForm drUIForm = dtUIForm.GetDataRow(uiFormId);
            if (drUIForm == null)
            {
                return false;
            }

            string uiFormAssetName = AssetUtility.GetUIFormAsset(drUIForm.AssetName);
            if (string.IsNullOrEmpty(uiGroupName))
            {
                return uiComponent.HasUIForm(uiFormAssetName);
            }

            IUIGroup uiGroup = uiComponent.GetUIGroup(uiGroupName);
            if (uiGroup == null)
            {
                return false;
            }

            return uiGroup.HasUIForm(uiFormAssetName);
        }

        public static UGuiForm GetUIForm(this UIComponent uiComponent, UIFormId uiFormId, string uiGroupName = null)
        {
            return GetUIForm(uiComponent, (int) uiFormId, uiGroupName);
        }
        
        /// <summary>
        /// Same lookup as HasUIForm, but returns the form's logic cast to UGuiForm, or null for a
        /// missing row, group or form.
        /// </summary>
        public static UGuiForm GetUIForm(this UIComponent uiComponent, int uiFormId, string uiGroupName = null)
        {
            IDataTable<DRUIForm> dtUIForm = GameEntry.DataTable.GetDataTable<DRUIForm>();
            DRUIForm drUIForm = dtUIForm.GetDataRow(uiFormId);
            if (drUIForm == null)
            {
               return null;
            }

            string uiFormAssetName = AssetUtility.GetUIFormAsset(drUIForm.AssetName);
            UIForm uiForm = null;
            if (string.IsNullOrEmpty(uiGroupName))
            {
                uiForm = uiComponent.GetUIForm(uiFormAssetName);
                if (uiForm == null)
                {
                    return null;
                }

                return (UGuiForm)uiForm.Logic;
            }

            IUIGroup uiGroup = uiComponent.GetUIGroup(uiGroupName);
            if (uiGroup == null)
            {
                return null;
            }

            uiForm = (UIForm)uiGroup.GetUIForm(uiFormAssetName);
            if (uiForm == null)
            {
                return null;
            }

            return (UGuiForm)uiForm.Logic;
        }

        public static void CloseUIForm(this UIComponent uiComponent, UGuiForm uiForm)
        {
            // Closes through the UGuiForm's underlying UIForm.
            uiComponent.CloseUIForm(uiForm.UIForm);
        }

        public static int? OpenUIForm(this UIComponent uiComponent, UIFormId uiFormId, object userData = null)
        {
            // Only this enum overload plays the form-open sound; calls made with a raw int id open
            // silently.
            GameEntry.Sound.PlaySound(Constant.Sound.FormOpen);
            return OpenUIForm(uiComponent, (int) uiFormId, userData);
        }

        /// <summary>
        /// Returns null and warns when the id has no row; otherwise returns the framework's serial
        /// id for the opening form, using the row's group name and its flag for pausing covered
        /// forms.
        /// </summary>
        public static int? OpenUIForm(this UIComponent uiComponent, int uiFormId, object userData = null)
        {
            IDataTable<DRUIForm> dtUIForm = GameEntry.DataTable.GetDataTable<DRUIForm>();
            DRUIForm drUIForm = dtUIForm.GetDataRow(uiFormId);
            if (drUIForm == null)
            {
                Log.Warning("Can not load UI form '{0}' from data table.", uiFormId.ToString());
                return null;
            }

            string uiFormAssetName = AssetUtility.GetUIFormAsset(drUIForm.AssetName);
           
            return uiComponent.OpenUIForm(uiFormAssetName, drUIForm.UIGroupName, Constant.AssetPriority.UIFormAsset, drUIForm.PauseCoveredUIForm, userData);
        }

        /// <summary>
        /// 显示窗口（UI）
        /// </summary>
        /// <param name="uiComponent"></param>
        /// <param name="dialogParams"></param>
        public static void OpenDialog(this UIComponent uiComponent, DialogParams dialogParams)
        {
        }
    }
}
