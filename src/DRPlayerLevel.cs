/*
 * Holds one player level row with a Target, a diamond Reward, a coin OfflineReward and a
 * SuperBurger value, all built by BigInteger from text in that column order after the first cell
 * is skipped.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRPlayerLevel : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public BigInteger Target
        {
            get;
            private set;
        }

        // 钻石
        public BigInteger Reward
        {
            get;
            private set;
        }
        
        // 金币
        public BigInteger OfflineReward
        {
            get;
            private set;
        }
        
        public BigInteger SuperBurger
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
            // These cells are read by BigInteger rather than int.Parse, so each must hold text
            // that type accepts.
            Target = new BigInteger(dataDatas[index++]);
            Reward = new BigInteger(dataDatas[index++]);
            OfflineReward = new BigInteger(dataDatas[index++]);
            SuperBurger = new BigInteger(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRPlayerLevel>();
        }
    }
}
