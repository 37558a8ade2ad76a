using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// One task row: its description, its reward and a claim button that only a done task can
    /// press.
    /// </summary>
    public class TaskItem : MonoBehaviour
    {
        [SerializeField]
        private Text TaskDescText;

        [SerializeField]
        private Text RewardText;

        [SerializeField]
        private Image CoinImage;

        [SerializeField]
        private Image DiamondImage;

        /// <summary>
        /// Named like its node, the path the task guide puts its hand on.
        /// </summary>
        [SerializeField]
        private Button Image_Button;

        public void SetData(TaskForm parent, DRTask task, bool done)
        {
            TaskDescText.text = LocalizeFormatHelper.FormatValue(LocalizeFormatHelper.GetLocalizedString(task.TaskDesc), task.TaskTagValue);
            RewardText.text = task.RewardAmount.CustomString();
            CoinImage.gameObject.SetActive(task.RewardType == TaskRewardType.Coin);
            DiamondImage.gameObject.SetActive(task.RewardType == TaskRewardType.Diamond);
            Image_Button.interactable = done;
            Image_Button.onClick.RemoveAllListeners();
            Image_Button.onClick.AddListener(() => parent.Claim(task));
        }
    }
}
