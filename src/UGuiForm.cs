using GameFramework;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Base of the game's UI forms. The forms play their own open and close tweens, so Close
    /// closes at once.
    /// </summary>
    public abstract class UGuiForm : UIFormLogic
    {
        /// <summary>
        /// The view's texts that are dictionary keys show in the language of the time the instance is made;
        /// a language change releases the unused instances, so the next open makes the form anew.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            foreach (Text text in GetComponentsInChildren<Text>(true))
            {
                text.text = LocalizeFormatHelper.GetLocalizedString(text.text);
            }
        }

        public void Close()
        {
            GameEntry.UI.CloseUIForm(this);
        }

        protected void FireCommonEvent(CommonEventType type, object extraData = null)
        {
            CommonEvent evt = ReferencePool.Acquire<CommonEvent>();
            evt.EventType = type;
            evt.ExtraData = extraData;
            GameEntry.Event.Fire(this, evt);
        }

        /// <summary>
        /// Plays a row of the Sound table, e.g. 1 GotDiamond, 2 GotCoin, 8 LevelUp.
        /// </summary>
        public void PlaySound(int soundId)
        {
            GameEntry.Sound.PlaySound(soundId);
        }
    }
}
