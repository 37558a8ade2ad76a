/*
 * Holds one per-scene price upgrade step: a Level, a BigInteger Price and three float values named
 * PriceFactor, GoldenBurger and UpgradePercentage, all parsed once by ParseDataRow and then fixed
 * by private setters.
 */
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRPriceUpgrade : IDataRow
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

        public float PriceFactor
        {
            get;
            private set;
        }

        public float GoldenBurger
        {
            get;
            private set;
        }

        public float UpgradePercentage
        {
            get;
            private set;
        }

        /// <summary>
        /// A per-scene price upgrade step. The three float columns are read with a decimal point,
        /// whatever the device locale.
        /// </summary>
        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            // Skips the first cell of the split row; every read after it advances index by one, so
            // the reads must follow the table's column order.
            index++;

            Id = int.Parse(dataDatas[index++]);
            SceneId = int.Parse(dataDatas[index++]);
            Level = int.Parse(dataDatas[index++]);
            // Price is built from text by BigInteger, not int.Parse.
            Price = new BigInteger(dataDatas[index++]);
            PriceFactor = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
            GoldenBurger = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
            UpgradePercentage = float.Parse(dataDatas[index++], CultureInfo.InvariantCulture);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRPriceUpgrade>();
        }
    }
}
