using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// Short message that closes itself. Opened with a dictionary key (a text that is no key shows
    /// as it is) or with ObjectPair(false, diamonds) for the diamonds just received. Several may be
    /// open at once.
    /// </summary>
    public class TipMessageForm : UGuiForm
    {
        /// <summary>
        /// Seconds a tip stays, counted in real time so it also closes while the game is paused.
        /// </summary>
        private const float ShowSeconds = 1.5f;

        [SerializeField]
        private Text MessageText;

        private float shownTime;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            shownTime = 0;
            ObjectPair pair = userData as ObjectPair;
            if (pair != null)
            {
                string format = LocalizeFormatHelper.GetLocalizedString("Tips_GotDiamond");
                MessageText.text = LocalizeFormatHelper.FormatValue(format, (int)pair.Second);
            }
            else
            {
                MessageText.text = LocalizeFormatHelper.GetLocalizedString((string)userData);
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            shownTime += realElapseSeconds;
            if (shownTime >= ShowSeconds)
            {
                Close();
            }
        }
    }
}
