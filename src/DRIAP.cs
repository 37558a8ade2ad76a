/*
 * Holds one purchase row: an Id, the ProductId text and a float Price, read in that column order
 * after the first cell of the split row is skipped.
 */
using System.Collections.Generic;
using System.Globalization;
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

            // int.Parse throws on a cell that is not a whole number.
            Id = int.Parse(dataDatas[index++]);
            ProductId = dataDatas[index++];
            // Read with the decimal point the table stores, whatever the device locale.
            Price = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRIAP>();
        }
    }
}
