/*
 * Holds one challenge item row: ParseDataRow reads the id, a PropertyType, an effect, a cost, a
 * cooldown in seconds and three text cells in that column order after skipping the first cell, and
 * the private setters keep the values fixed afterwards.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRChallengeItem : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public PropertyType Type
        {
            get;
            private set;
        }

        public int Effect
        {
            get;
            private set;
        }

        public int Cost
        {
            get;
            private set;
        }

        public int CDTime // s
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Desc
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
            index++;
            
            Id = int.Parse(dataDatas[index++]);
            // The number is cast to PropertyType without a range check, so a value with no named
            // member is kept as is.
            Type = (PropertyType)int.Parse(dataDatas[index++]);
            Effect = int.Parse(dataDatas[index++]);
            Cost = int.Parse(dataDatas[index++]);
            CDTime = int.Parse(dataDatas[index++]);
            Name = dataDatas[index++];
            Desc = dataDatas[index++];
            Icon = dataDatas[index++];
        }

        void AvoidJIT()
        {
            new Dictionary<int, DRChallengeItem>();
        }
    }
}
