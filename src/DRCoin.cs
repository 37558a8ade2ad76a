/*
 * Holds one coin row with an Id and a Lower and Higher value built by BigInteger from text;
 * ParseDataRow skips the first cell and reads the three columns in that order.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRCoin : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public BigInteger Lower
        {
            get;
            private set;
        }

        public BigInteger Higher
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
            Lower = new BigInteger(dataDatas[index++]);
            Higher = new BigInteger(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRCoin>();
        }
    }
}
