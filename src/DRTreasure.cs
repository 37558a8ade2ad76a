/*
 * Row of the treasure table, holding scene, treasure type, reward type and an integer reward
 * value. Fields are parsed in column order after a skipped first column.
 */
using System.Collections.Generic;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRTreasure : IDataRow
    {
        public int Id { get; private set; }
        #region Custom Props

        /// <summary>
        /// 场景Id
        /// </summary>
        public int SceneId { get; private set; }

        /// <summary>
        /// 类型
        /// </summary>
        public TreasureType TreasureType { get; private set; }

        /// <summary>
        /// 奖励类型
        /// </summary>
        public RewardType RewardType { get; private set; }

        /// <summary>
        /// 奖励数值
        /// </summary>
        public int RewardValue { get; private set; }

        #endregion Custom Props

        public void ParseDataRow(string dataRowText)
        {
            string[] data = dataRowText.SplitDataRow();
            int index = 0;
            index++;
            Id = int.Parse(data[index++]);
            SceneId = int.Parse(data[index++]);
            // Both type columns hold integers that are cast straight to their enums without
            // validation.
            TreasureType = (TreasureType) int.Parse(data[index++]);
            RewardType = (RewardType) int.Parse(data[index++]);
            RewardValue = int.Parse(data[index++]);
        }

        private void AvoidJIT()
        {
            new Dictionary<int, DRTreasure>();
        }
    }
}
