/*
 * Holds one achievement row from a data table: ParseDataRow fills every property from a single
 * text row, and since the setters are private and only ParseDataRow sets them, the values change
 * only through that parse. Four cells hold comma-separated lists that become arrays, and the rest
 * map one cell to one property in a fixed column order.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRAcheive : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public int AchievementType
        {
            get;
            private set;
        }
        
        public int AchievementSubType
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Its length follows the comma count of its own cell, independently of the other list
        /// columns.
        /// </summary>
        public int[] TrophyTypes
        {
            get;
            private set;
        }
        
        public string[] TrophyIcons
        {
            get;
            private set;
        }
        
        public string AchievementDes 
        {
            get;
            private set;
        }
        
        public string AchievementIcon
        {
            get;
            private set;
        }
        
        public string AchievementCompleteIcon
        {
            get;
            private set;
        }

        public BigInteger[] AchievementTargets
        {
            get;
            private set;
        }
        
        public int AchievementTargetType
        {
            get;
            private set;
        }
        
        public TaskRewardType AchievementRewardType
        {
            get;
            private set;
        }
        
        public BigInteger[] AchievementRewardCounts
        {
            get;
            private set;
        }
        
        public bool isEnable
        {
            get;
            private set;
        }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            // Steps past the first cell of the split row, which no property takes; every later
            // read advances index by one, so the order of reads below must match the table's
            // columns.
            index++;
            
            Id = int.Parse(dataDatas[index++]);
            AchievementType = int.Parse(dataDatas[index++]);
            AchievementSubType = int.Parse(dataDatas[index++]);
            
            // A cell such as "1,2,3" gives three entries; an empty cell still splits into one
            // empty string, which int.Parse rejects with an exception.
            string[] texts = dataDatas[index++].Split(',');
            TrophyTypes = new int[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                TrophyTypes[i] = int.Parse(texts[i]);
            }
            
            // Icon names are kept as text, one per comma-separated item.
            texts = dataDatas[index++].Split(',');
            TrophyIcons = new string[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                TrophyIcons[i] = texts[i];
            }
            
            AchievementDes = dataDatas[index++];
            AchievementIcon = dataDatas[index++];
            AchievementCompleteIcon = dataDatas[index++];
            
            texts = dataDatas[index++].Split(',');
            AchievementTargets = new BigInteger[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                // Targets are built from text by BigInteger rather than int.Parse, so each item is
                // read whole from its string.
                AchievementTargets[i] = new BigInteger(texts[i]);
            }

            AchievementTargetType = int.Parse(dataDatas[index++]);
            // The integer is cast straight to the enum, so a number with no named member is kept
            // as is.
            AchievementRewardType = (TaskRewardType)int.Parse(dataDatas[index++]);
            
            texts = dataDatas[index++].Split(',');
            AchievementRewardCounts = new BigInteger[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                AchievementRewardCounts[i] = new BigInteger(texts[i]);
            }
            
            // Only the value 1 enables the row; 0, 2 or any other number leaves isEnable false.
            isEnable = int.Parse(dataDatas[index++]) == 1;
        }
        void AvoidJIT()
        {
            new Dictionary<int, DRAcheive>();
        }
    }
}
