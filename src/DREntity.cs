/*
 * Maps an entity Id to an AssetName read from its table row.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DREntity : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public string AssetName
        {
            get;
            private set;
        }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            index++;

            Id = int.Parse(dataDatas[index++]);
            // Skips the column between Id and AssetName, for which this class keeps no value.
            index++;
            AssetName = dataDatas[index++];
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DREntity>();
        }
    }
}
