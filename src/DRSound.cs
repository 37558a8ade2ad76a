/*
 * Row of the sound data table. ParseDataRow reads Id, asset name, priority and volume from one
 * text row, in column order.
 */
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRSound : IDataRow
    {
        public int Id { get; protected set; }
        #region Custom Props

        /// <summary>
        /// 资源名称
        /// </summary>
        public string AssetName { get; private set; }

        /// <summary>
        /// 优先级
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// 音量
        /// </summary>
        public float Volume { get; private set; }

        #endregion

        public void ParseDataRow(string dataRowText)
        {
            string[] data = dataRowText.SplitDataRow();
            int index = 0;
            // Columns 0 and 2 are skipped, so Id comes from column 1 and AssetName from column 3.
            index++;
            Id = int.Parse(data[index++]);
            index++;
            AssetName = data[index++];
            Priority = int.Parse(data[index++]);
            // Invariant culture makes 0.5 parse the same on devices whose locale uses a decimal
            // comma.
            Volume = float.Parse(data[index++], CultureInfo.InvariantCulture);
        }

        private void AvoidJIT()
        {
            new Dictionary<int, DRSound>();
        }
    }
}
