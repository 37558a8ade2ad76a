/*
 * Holds one customer type row read from text by ParseDataRow, covering VIP status, image, making
 * time, burger count, speed, entity id, animation names and two integer fields. Float cells are
 * parsed with the invariant culture so a decimal point reads the same on every locale.
 */
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRCustomer : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public bool IsVip
        {
            get;
            private set;
        }
        
        public string ImagePath
        {
            get;
            private set;
        }

        // s
        public float MakingTime
        {
            get;
            private set;
        }
        
        public float VipSpeed
        {
            get;
            private set;
        }
        
        public int BurgerCount
        {
            get;
            private set;
        }
        
        public int EntityId
        {
            get;
            private set;
        }
        
        public string EatAnimation
        {
            get;
            private set;
        }
        
        public string GetPtAnimation
        {
            get;
            private set;
        }
        
        public int ShowFlag
        {
            get;
            private set;
        }
        
        public int AchieveNum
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
            // bool.Parse takes only true or false in any letter case; any other text throws.
            IsVip = bool.Parse(dataDatas[index++]);
            ImagePath = dataDatas[index++];
            MakingTime = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
            // BurgerCount is read before VipSpeed even though the properties are declared the
            // other way round; the order of reads is what must match the columns.
            BurgerCount = int.Parse(dataDatas[index++]);
            VipSpeed = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
            EntityId = int.Parse(dataDatas[index++]);
            EatAnimation = dataDatas[index++];
            GetPtAnimation = dataDatas[index++];
            ShowFlag = int.Parse(dataDatas[index++]);
            AchieveNum = int.Parse(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRCustomer>();
        }
    }
}
