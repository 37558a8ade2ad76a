/*
 * Holds one named parameter row whose Value stays as raw text, read in the order Id, Name, Value
 * after the first cell is skipped.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRParam : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Value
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
            Name = dataDatas[index++];
            // No conversion happens here, so each caller parses Value into the type it needs.
            Value = dataDatas[index++];
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRParam>();
        }
    }
}
