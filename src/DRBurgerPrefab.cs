/*
 * Maps a burger and level to a prefab name: ParseDataRow reads Id, BurgerId, Level and Prefab in
 * that column order, and the private setters leave the values fixed after that.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRBurgerPrefab : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }
        
        public int BurgerId
        {
            get;
            private set;
        }
        
        public int Level
        {
            get;
            private set;
        }
        
        public string Prefab
        {
            get;
            private set;
        }
        
        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            // The first cell of the split row belongs to no property.
            index++;
            
            Id = int.Parse(dataDatas[index++]);
            BurgerId = int.Parse(dataDatas[index++]);
            Level = int.Parse(dataDatas[index++]);
            Prefab = dataDatas[index++];
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRBurgerPrefab>();
        }
    }
}
