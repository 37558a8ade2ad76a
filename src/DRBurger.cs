/*
 * Describes one burger from a data table and answers price, making-time and star questions by
 * combining its row with the saved burger level and the material table. ParseDataRow must run
 * first, since every method reads the arrays it fills. BurgerPrice and BurgerStar read the current
 * level from GameEntry.PersistentData and look each id in MaterailIds up in the DRMaterail table,
 * while PreviousBurger and NextBurger find neighbours by Id within the same SceneId.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRBurger : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }
        
        public int NeedPlayerLevel
        {
            get;
            private set;
        }

        public int SceneId
        {
            get;
            private set;
        }
        
        public string Name
        {
            get;
            private set;
        }

        public int[] MaterailIds
        {
            get;
            private set;
        }
        
        public int MaxLevel
        {
            get;
            private set;
        }
        
        public int[] TimeRelLevel
        {
            get;
            private set;
        }
        
        public float[] MakingTime
        {
            get;
            private set;
        }
        
        public BigInteger[] UpgradeCost
        {
            get;
            private set;
        }
        
        public BigInteger[] Price
        {
            get;
            private set;
        }
        
        public int IsAdvBurger
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the making time at the highest index whose threshold the level has reached,
        /// scanning from the end. With TimeRelLevel {1, 10, 25} and MakingTime {3, 2, 1}, level 12
        /// fails 25, stops at 10 and returns 2; a level below every threshold leaves index at 0 and
        /// gets MakingTime[0].
        /// </summary>
        public float GetMakingTimeByBurgerLevel(int level)
        {
            int index = 0;
            for (int i = TimeRelLevel.Length - 1; i >= 0; i--)
            {
                index = i;
                if (level >= TimeRelLevel[i])
                {
                    break;
                }
            }

            return MakingTime[index];
        }
        
        public BigInteger BurgerPrice()
        {
            float factor = BurgerUtility.BurgerPriceFactor();
            // A material adds to this total only if its price is above zero and its Level is at or
            // below the saved burger level.
            BigInteger materialPrice = 0;
            foreach (int materialId in MaterailIds)
            {
                int level = GameEntry.PersistentData.GetBurgerLevel(Id);
                DRMaterail drMaterail = GameEntry.DataTable.GetDataTable<DRMaterail>().GetDataRow(p => p.Id == materialId);
                if (drMaterail.Price > 0)
                {
                    if (drMaterail.Level <= level)
                    {
                        materialPrice += drMaterail.Price;
                    }
                }
            }
            int curLevel = GameEntry.PersistentData.GetBurgerLevel(Id);
            // Price is indexed by level minus one, so level 1 reads the first entry. The factor is
            // scaled by 1000 and truncated to an int before multiplying, keeping three decimals: a
            // factor of 1.2345 becomes 1234, so the sum is multiplied by 1234 and then divided by
            // 1000.
            return (Price[curLevel - 1] + materialPrice) * (int)(factor * 1000) / 1000;
        }
        
        /// <summary>
        /// Gives the 1-based position, among non-cover materials in MaterailIds order, of the last
        /// one whose Level is at or below the burger's level, or 0 if none is. With material levels
        /// {1, 5, 10} and burger level 6, the scan from the end skips 10, stops at 5 and returns 2.
        /// </summary>
        public int BurgerStar()
        {
            int star = 0;
            List<DRMaterail> materialList = GetInnerMaterials();
            int level = GameEntry.PersistentData.GetBurgerLevel(Id);
            for (int i = materialList.Count - 1; i >= 0 ; i--)
            {
                if (materialList[i].Level <= level)
                {
                    star = i + 1;
                    break;
                }
            }

            return star;
        }
        
        /// <summary>
        /// Keeps the order of MaterailIds and drops every material whose Type is
        /// ResourceClass.ClassType.Cover.
        /// </summary>
        public List<DRMaterail> GetInnerMaterials()
        {
            List<DRMaterail> materialList = new List<DRMaterail>();
            foreach (int materialId in MaterailIds)
            {
                DRMaterail drMaterail = GameEntry.DataTable.GetDataTable<DRMaterail>().GetDataRow(p => p.Id == materialId);
                if (drMaterail.Type != ResourceClass.ClassType.Cover)
                {
                    materialList.Add(drMaterail);
                }
            }

            return materialList;
        }
        
        /// <summary>
        /// Treats burgers in a scene as having consecutive Ids: the neighbour is the row with Id
        /// one lower and the same SceneId.
        /// </summary>
        public DRBurger PreviousBurger()
        {
            return GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRow(
                p => p.Id == Id - 1 && p.SceneId == SceneId);
        }
        
        /// <summary>
        /// Same rule as PreviousBurger, with Id one higher.
        /// </summary>
        public DRBurger NextBurger()
        {
            return GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRow(
                p => p.Id == Id + 1 && p.SceneId == SceneId);
        }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            // Skips the first cell of the split row; each read below advances index, so the order
            // of reads must match the table's columns.
            index++;
            
            Id = int.Parse(dataDatas[index++]);
            NeedPlayerLevel = int.Parse(dataDatas[index++]);
            SceneId = int.Parse(dataDatas[index++]);
            Name = dataDatas[index++];
            string materialIdsText = dataDatas[index++];
            string[] materialIdTexts = materialIdsText.Split(',');
            MaterailIds = Array.ConvertAll<string, int>(materialIdTexts, int.Parse);
            MaxLevel = int.Parse(dataDatas[index++]);
            string timeRelLevelText = dataDatas[index++];
            string[] timeRelLevelTexts = timeRelLevelText.Split(',');
            TimeRelLevel = Array.ConvertAll<string, int>(timeRelLevelTexts, int.Parse);
            string makingTimeText = dataDatas[index++];
            string[] makingTimeTexts = makingTimeText.Split(',');
            // Invariant culture makes a decimal point parse the same on every device locale.
            MakingTime = System.Array.ConvertAll<string, float>(makingTimeTexts, s => float.Parse(s, CultureInfo.InvariantCulture));
            string upgradeCostText = dataDatas[index++];
            string[] upgradeCostTexts = upgradeCostText.Split(',');
            // Each cost is built from its own comma-separated item, so the array has one entry per
            // item.
            UpgradeCost = new BigInteger[upgradeCostTexts.Length];
            for (int i = 0; i < upgradeCostTexts.Length; i++)
            {
                UpgradeCost[i] = new BigInteger(upgradeCostTexts[i]);
            }
            string priceText = dataDatas[index++];
            string[] priceTexts = priceText.Split(',');
            Price = new BigInteger[priceTexts.Length];
            for (int i = 0; i < priceTexts.Length; i++)
            {
                Price[i] = new BigInteger(priceTexts[i]);
            }

            IsAdvBurger = int.Parse(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRBurger>();
        }
    }
}
