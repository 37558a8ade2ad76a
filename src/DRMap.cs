/*
 * Holds one map entry row: a SceneId, an integer Type, an Icon name and a RefId, read in that
 * column order after the first cell is skipped, with private setters that keep them fixed after
 * parsing.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRMap : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public int SceneId
        {
            get;
            private set;
        }

        public int Type
        {
            get;
            private set;
        }

        public string Icon
        {
            get;
            private set;
        }

        public int RefId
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
            SceneId = int.Parse(dataDatas[index++]);
            // Type stays a plain int; this class gives its numbers no meaning.
            Type = int.Parse(dataDatas[index++]);
            Icon = dataDatas[index++];
            RefId = int.Parse(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRMap>();
        }
    }
}
