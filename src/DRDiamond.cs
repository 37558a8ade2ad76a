/*
 * Holds one diamond row read by ParseDataRow: an icon name, Base and Free counts, a Flag, a
 * FreeLabel text and Times, in that column order after the first cell is skipped. The private
 * setters leave the values fixed after parsing.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRDiamond : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public string Icon
        {
            get;
            private set;
        }

        public int Base
        {
            get;
            private set;
        }

        public int Free
        {
            get;
            private set;
        }
        
        public int Flag
        {
            get;
            private set;
        }
        
        public string FreeLabel
        {
            get;
            private set;
        }
        
        public int Times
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
            Icon = dataDatas[index++];
            // Each integer cell must hold text that int.Parse accepts, or parsing stops with an
            // exception.
            Base = int.Parse(dataDatas[index++]);
            Free = int.Parse(dataDatas[index++]);
            Flag = int.Parse(dataDatas[index++]);
            FreeLabel = dataDatas[index++];
            Times = int.Parse(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRDiamond>();
        }
    }
}
