using GameFramework;
using GameFramework.Resource;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// Task screen: one row for the current task of each TaskType. A done task pays its reward when
    /// claimed and its type moves on to the next task.
    /// </summary>
    public class TaskForm : UGuiForm
    {
        [SerializeField]
        private Transform Content;

        [SerializeField]
        private Button CloseButton;

        private GameObject _ItemTemplate;

        private readonly List<GameObject> _ItemList = new List<GameObject>();

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                SendToGuideSystemEvent guideEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
                guideEvent.Type = GuideEventType.TaskFormClose;
                GameEntry.Event.Fire(this, guideEvent);
                FireCommonEvent(CommonEventType.TaskFormClosing);
                Close();
            });
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets("Item_Task"), new LoadAssetCallbacks((assetName, asset, duration, data) =>
            {
                _ItemTemplate = asset as GameObject;
                _InitUI();
                // The rows exist now, so the guide finds the first row's button.
                SendToGuideSystemEvent guideEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
                guideEvent.Type = GuideEventType.TaskFormOpen;
                guideEvent.Data = this;
                GameEntry.Event.Fire(this, guideEvent);
            }));
        }

        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            _ClearItems();
        }

        /// <summary>
        /// Rows in TaskType order; a type with no current task (all claimed, or its level not
        /// reached) has no row.
        /// </summary>
        private void _InitUI()
        {
            _ClearItems();
            foreach (TaskType type in System.Enum.GetValues(typeof(TaskType)))
            {
                DRTask task = Global.GetCurrentTask(type);
                if (task == null)
                {
                    continue;
                }
                GameObject item = Instantiate(_ItemTemplate, Content);
                item.GetComponent<TaskItem>().SetData(this, task, ProcedureMain.CheckTask(type));
                _ItemList.Add(item);
            }
        }

        private void _ClearItems()
        {
            foreach (GameObject item in _ItemList)
            {
                Destroy(item);
            }
            _ItemList.Clear();
        }

        /// <summary>
        /// Pays the reward of a done task, moves its type to the next task (-1 after the last) and
        /// shows the list again.
        /// </summary>
        public void Claim(DRTask task)
        {
            PlaySound(Constant.Sound.TaskCoin);
            CommonEventType changed;
            if (task.RewardType == TaskRewardType.Coin)
            {
                GameEntry.PersistentData.SetCoinCount(GameEntry.PersistentData.GetCoinCount() + task.RewardAmount);
                // Sent by another form than GameForm, CoinsSpent makes ProcedureMain show the new
                // coin count.
                changed = CommonEventType.CoinsSpent;
            }
            else
            {
                GameEntry.PersistentData.SetDiamondCount(GameEntry.PersistentData.GetDiamondCount() + task.RewardAmount.ToInt());
                changed = CommonEventType.DiamondChanged;
            }
            DRTask next = task.NextTask();
            GameEntry.PersistentData.SetCurrentTaskId(task.TaskType, next != null ? next.Id : -1);

            TaskItemEvent taskEvent = ReferencePool.Acquire<TaskItemEvent>();
            taskEvent.Task = task;
            GameEntry.Event.Fire(this, taskEvent);
            FireCommonEvent(changed);

            NORTETECManager sdk = Global.SDKManager.GetComponent<NORTETECManager>();
            sdk.Task.type = (int)task.TaskType;
            sdk.Task.playerlevel = GameEntry.PersistentData.GetPlayerLevel();
            sdk.SendEvent(SDKStatisticsEventType.Task);
            _InitUI();
        }
    }
}
