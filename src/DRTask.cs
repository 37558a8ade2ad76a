/*
 * Row of the task table. Tasks form one chain per TaskType, ordered by Id, which NextTask and
 * PrevTask walk. For function level tasks, TaskTagType packs two numbers that SceneId and
 * FunctionType unpack. All other fields are read straight from the row in column order.
 */
using System.Collections.Generic;
using System.Linq;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRTask : IDataRow
    {
        public int Id { get; private set; }
        #region Custom Props

        /// <summary>
        /// 任务类型
        /// </summary>
        public TaskType TaskType { get; private set; }

        /// <summary>
        /// 条件类型
        /// </summary>
        public TaskConditionType ConditionType { get; private set; }

        /// <summary>
        /// 条件值
        /// </summary>
        public int ConditionValue { get; private set; }

        /// <summary>
        /// 标签（如食材id）
        /// </summary>
        public int TaskTagType { get; private set; }

        /// <summary>
        /// 功能关卡任务时，表示标签的十位及以上部分
        /// 其他任务类型不能调用该方法
        /// </summary>
        public int SceneId()
        {
            if (TaskType == TaskType.FunctionLevelTask)
            {
                // Integer division drops the units digit, so tag 53 gives scene 5.
                return TaskTagType / 10;
            }
            // Any other task type throws, so callers must check TaskType before calling.
            throw new System.NotSupportedException();
        }
        
        /// <summary>
        /// 功能关卡任务时，表示标签的个位数
        /// 其他任务类型不能调用该方法
        /// </summary>
        public int FunctionType()
        {
            if (TaskType == TaskType.FunctionLevelTask)
            {
                // Keeps only the units digit, so tag 53 gives function type 3.
                return TaskTagType % 10;
            }
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// 标签值（如食材数量）
        /// </summary>
        public int TaskTagValue { get; private set; }

        /// <summary>
        /// 任务描述
        /// </summary>
        public string TaskDesc { get; private set; }

        /// <summary>
        /// 任务Icon
        /// </summary>
        public string TaskIcon { get; private set; }

        /// <summary>
        /// 奖励类型
        /// </summary>
        public TaskRewardType RewardType { get; private set; }

        /// <summary>
        /// 奖励数值
        /// </summary>
        public BigInteger RewardAmount { get; private set; }

        /// <summary>
        /// 场景Icon
        /// </summary>
        public string SceneIcon { get; private set; }

        public DRTask NextTask()
        {
            // Filters to the same TaskType and higher Ids, then takes the smallest. The result is
            // null when this is the last task of its type.
            return GameEntry.DataTable.GetDataTable<DRTask>().GetDataRows(p => p.TaskType == TaskType && p.Id > Id).OrderBy(p => p.Id).FirstOrDefault();
        }

        public DRTask PrevTask()
        {
            // Same filter with lower Ids, taking the largest, which is the task just before this
            // one. The result is null at the start of the chain.
            return GameEntry.DataTable.GetDataTable<DRTask>().GetDataRows(p => p.TaskType == TaskType && p.Id < Id).OrderBy(p => p.Id).LastOrDefault();
        }
        #endregion Custom Props

        public void ParseDataRow(string dataRowText)
        {
            string[] data = dataRowText.SplitDataRow();
            int index = 0;
            index++;
            Id = int.Parse(data[index++]);
            // Enum columns are stored as integers and cast without range checks, so an unlisted
            // number becomes an unnamed enum value.
            TaskType = (TaskType) int.Parse(data[index++]);
            ConditionType = (TaskConditionType) int.Parse(data[index++]);
            ConditionValue = int.Parse(data[index++]);
            TaskTagType = int.Parse(data[index++]);
            TaskTagValue = int.Parse(data[index++]);
            TaskDesc = data[index++];
            TaskIcon = data[index++];
            RewardType = (TaskRewardType) int.Parse(data[index++]);
            // Reward amounts are parsed as BigInteger from text, allowing values beyond the int
            // range.
            RewardAmount = new BigInteger(data[index++]);
            SceneIcon = data[index++];
        }

        private void AvoidJIT()
        {
            new Dictionary<int, DRTask>();
        }
    }
}
