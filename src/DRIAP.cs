using System.Collections.Generic;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRIAP : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public string ProductId
        {
            get;
            private set;
        }

        public float Price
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
            ProductId = dataDatas[index++];
            // float.Parse uses the current culture, so a decimal comma or point in the table
            // depends on the device locale.
            Price = float.Parse(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRIAP>();
        }
    }
}
