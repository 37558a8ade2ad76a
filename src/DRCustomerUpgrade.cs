/*
 * Holds one per-scene customer upgrade step: Level, Price, an idle customer factor, a space count
 * and an upgrade percentage, parsed in that column order after the first cell is skipped.
 */
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRCustomerUpgrade : IDataRow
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

        public int Level
        {
            get;
            private set;
        }

        public BigInteger Price
        {
            get;
            private set;
        }

        public float IdleCustomerFactor
        {
            get;
            private set;
        }

        public int CustomerSpace { get; private set; }

        /// <summary>
        /// Unlike the other properties its setter is public, so any caller can change it after the
        /// row is parsed.
        /// </summary>
        public float UpgradePercentage
        {
            get;
            set;
        }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            index++;

            Id = int.Parse(dataDatas[index++]);
            SceneId = int.Parse(dataDatas[index++]);
            Level = int.Parse(dataDatas[index++]);
            Price = new BigInteger(dataDatas[index++]);
            // Invariant culture keeps the decimal point independent of device locale.
            IdleCustomerFactor = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
            CustomerSpace = int.Parse(dataDatas[index++]);
            UpgradePercentage = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRCustomerUpgrade>();
        }
    }
}
