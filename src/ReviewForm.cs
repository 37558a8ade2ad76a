/*
 * Fills the question and both button labels from the localized strings on open, and routes both
 * buttons to the same Answer handler, which plays the tap sound, saves the review flag and closes
 * the form.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// Asks the player for a rating. Either answer saves the review flag, so the question is asked
    /// only once.
    /// </summary>
    public class ReviewForm : UGuiForm
    {
        [SerializeField]
        private Text QuestionText;

        [SerializeField]
        private Button RateButton;

        [SerializeField]
        private Button LaterButton;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            QuestionText.text = LocalizeFormatHelper.GetLocalizedString("Review_Ask");
            RateButton.GetComponentInChildren<Text>().text = LocalizeFormatHelper.GetLocalizedString("Review_Rate");
            LaterButton.GetComponentInChildren<Text>().text = LocalizeFormatHelper.GetLocalizedString("Review_Later");

            // Clearing before adding keeps one listener per button each time OnOpen runs; without
            // it, a form opened again would run Answer once per earlier opening on a single click.
            RateButton.onClick.RemoveAllListeners();
            RateButton.onClick.AddListener(Answer);
            LaterButton.onClick.RemoveAllListeners();
            LaterButton.onClick.AddListener(Answer);
        }

        private void Answer()
        {
            SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
            GameEntry.PersistentData.SetReviewFlag(true);
            Close();
        }
    }
}
