/*
 * Row of the speed upgrade table, one per scene and workshop level. It holds the price, the
 * conveyor speed factor, the burger capacity factor and the income increase. Values are read in
 * column order after a skipped first column, and floats use invariant culture so a decimal point
 * is read the same under every device locale.
 */
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRSpeedUpgrade : IDataRow
    {
        public int Id { get; private set; }
        #region Custom Props

        /// <summary>
        /// 场景Id
        /// </summary>
        public int SceneId { get; private set; }

        /// <summary>
        /// 制作车间等级
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// 升级花费
        /// </summary>
        public BigInteger Price { get; private set; }

        /// <summary>
        /// 升级后对应与之前的传送带速度比例
        /// </summary>
        public float ConveyorSpeedFactor { get; private set; }

        /// <summary>
        /// 升级后对应与之前的制作车间对应的汉堡容量比例
        /// </summary>
        public int BurgerSpaceFactor { get; private set; }

        /// <summary>
        /// 升级之后的收入增长百分比
        /// </summary>
        public float UpgradePercentage { get; private set; }

        #endregion Custom Props

        public void ParseDataRow(string dataRowText)
        {
            string[] data = dataRowText.SplitDataRow();
            int index = 0;
            index++;
            Id = int.Parse(data[index++]);
            SceneId = int.Parse(data[index++]);
            Level = int.Parse(data[index++]);
            // The price is read from text as a BigInteger, so values beyond the int range survive
            // parsing.
            Price = new BigInteger(data[index++]);
            ConveyorSpeedFactor = float.Parse(data[index++], CultureInfo.InvariantCulture);
            // This column is parsed as an integer, so a decimal value in the table makes int.Parse
            // throw.
            BurgerSpaceFactor = int.Parse(data[index++]);
            UpgradePercentage = float.Parse(data[index++], CultureInfo.InvariantCulture);
        }

        private void AvoidJIT()
        {
            new Dictionary<int, DRSpeedUpgrade>();
        }
    }
}
