/*
 * Row of the VIP level table, holding quantity, cost and icon for each level. NextLevel finds the
 * following level by Id.
 */
using System.Collections.Generic;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRVipLevel : IDataRow
    {
        public int Id { get; private set; }
        #region Custom Props

        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity { get; private set; }

        /// <summary>
        /// 花费
        /// </summary>
        public int Cost { get; private set; }

        /// <summary>
        /// icon
        /// </summary>
        public string Icon { get; private set; }

        public DRVipLevel NextLevel()
        {
            // Looks for exactly Id + 1, so level ids must be consecutive. A gap stops the lookup
            // even if later levels exist.
            return GameEntry.DataTable.GetDataTable<DRVipLevel>().GetDataRow(p => p.Id == Id + 1);
        }
        #endregion Custom Props

        public void ParseDataRow(string dataRowText)
        {
            string[] data = dataRowText.SplitDataRow();
            int index = 0;
            // Skips column 0. Id, Quantity, Cost and Icon then follow in that column order.
            index++;
            Id = int.Parse(data[index++]);
            Quantity = int.Parse(data[index++]);
            Cost = int.Parse(data[index++]);
            Icon = data[index++];
        }

        private void AvoidJIT()
        {
            new Dictionary<int, DRVipLevel>();
        }
    }
}
