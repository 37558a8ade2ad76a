/*
 * Holds one earnings row: Multiple, Time, a DiamondCost and an Icon name, read in that column
 * order by ParseDataRow.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DREarning : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public int Multiple
        {
            get;
            private set;
        }

        public int Time
        {
            get;
            private set;
        }

        public int DiamondCost
        {
            get;
            private set;
        }

        public string Icon
        {
            get;
            private set;
        }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            // The first cell belongs to no property; each read then advances index by one.
            index++;

            Id = int.Parse(dataDatas[index++]);
            Multiple = int.Parse(dataDatas[index++]);
            Time = int.Parse(dataDatas[index++]);
            DiamondCost = int.Parse(dataDatas[index++]);
            Icon = dataDatas[index++];
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DREarning>();
        }
    }
}
