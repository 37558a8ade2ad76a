/*
 * Maps a music Id to an AssetName read from its table row.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRMusic : IDataRow
    {
        public int Id
        {
            // The setter is protected, so a derived class can change Id as well.
            get; protected set;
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
            // Skips the column between Id and AssetName.
            index++;
            AssetName = dataDatas[index++];
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRMusic>();
        }
    }
}
