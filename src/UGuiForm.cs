using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Base of the game's UI forms. The forms play their own open and close tweens, so Close
    /// closes at once.
    /// </summary>
    public abstract class UGuiForm : UIFormLogic
    {
        public void Close()
        {
            GameEntry.UI.CloseUIForm(this);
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
