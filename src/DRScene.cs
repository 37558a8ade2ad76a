/*
 * Row of the scene data table. ParseDataRow fills the properties from one text row.
 * UnlockDiamondCount derives the early-unlock diamond price from the player's level. PreviousScene
 * and NextScene walk the loaded table in Id order, and they need GameEntry's data table to be
 * loaded.
 */
using System.Collections.Generic;
using System.Linq;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRScene : IDataRow
    {
        public int Id { get; protected set; }
        #region Custom Props

        /// <summary>
        /// 需要升级的等级
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// 升级花费的金钱
        /// </summary>
        public BigInteger Price { get; private set; }

        /// <summary>
        /// 对应的背景
        /// </summary>
        public int BackgroundId { get; private set; }

        /// <summary>
        /// 盘子的表现形式
        /// </summary>
        public string PlateImage { get; private set; }

        /// <summary>
        /// 旗帜的表现形式
        /// </summary>
        public string FlagImage { get; private set; }

        /// <summary>
        /// 场景名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 钻石解锁的等级
        /// </summary>
        public int DiamondUnlockLevel { get; private set; }
        
        /// <summary>
        /// 钻石解锁的花费
        /// </summary>
        public string DiamondUnlockCost { get; private set; }

        /// <summary>
        /// 广告解锁
        /// </summary>
        public int AdUnlockLevel { get; private set; }

        /// <summary>
        /// 广告解锁次数
        /// </summary>
        public int AdUnlockTimes { get; private set; }

        /// <summary>
        /// 解锁送的钻石
        /// </summary>
        public int BurgerDiamondReward { get; private set; }

        /// <summary>
        /// 背景图片
        /// </summary>
        public string BackgroundImage { get; private set; }
        /// <summary>
        /// 背景阴影颜色
        /// </summary>
        public string ShadingColor { get; private set; }
        /// <summary>
        /// 价格文本颜色
        /// </summary>
        public string LabelColor { get; private set; }

        /// <summary>
        /// 获取未解锁之前还需要的钻石数
        /// </summary>
        public int UnlockDiamondCount()
        {
           var playerLevel =  GameEntry.PersistentData.GetPlayerLevel();
           // Players who have already reached Level need no diamonds, so the result is 0.
           if (playerLevel >= Level)
           {
               return 0;
           }

           // Below DiamondUnlockLevel, diamond unlocking is not offered yet, and this is also
           // reported as 0.
           if (playerLevel < DiamondUnlockLevel)
           {
               return 0;
           }
           // DiamondUnlockCost is a comma list indexed by the levels above DiamondUnlockLevel.
           // Example: DiamondUnlockLevel 5, Level 8 and costs 30,20,10; at player level 6 the
           // index is 1, giving 20.
           var unlockLevel = playerLevel - DiamondUnlockLevel;
           var costs = DiamondUnlockCost.Split(',');
           // The list needs at least Level minus DiamondUnlockLevel entries, or the index runs
           // past its end.
           return int.Parse(costs[unlockLevel]);
        }

        #endregion Custom Props

        public void ParseDataRow(string dataRowText)
        {
            // SplitDataRow yields the row's columns. The index++ that follows skips column 0, and
            // the reads after it must follow the table's column order exactly.
            string[] data = dataRowText.SplitDataRow();
            int index = 0;
            index++;
            Id = int.Parse(data[index++]);
            Level = int.Parse(data[index++]);
            // Parsed from text into a BigInteger, so prices can exceed the int range.
            Price = new BigInteger(data[index++]);
            PlateImage = data[index++];
            FlagImage = data[index++];
            BackgroundId = int.Parse(data[index++]);
            Name = data[index++];
            DiamondUnlockLevel = int.Parse(data[index++]);
            DiamondUnlockCost = data[index++];
            AdUnlockLevel = int.Parse(data[index++]);
            AdUnlockTimes = int.Parse(data[index++]);
            BurgerDiamondReward = int.Parse(data[index++]);
            BackgroundImage = data[index++];
            ShadingColor = data[index++];
            LabelColor = data[index++];
        }

        /// <summary>
        /// Names Dictionary&lt;int, DRScene&gt; so that generic type is instantiated for
        /// ahead-of-time compilation.
        /// </summary>
        private void AvoidJIT()
        {
            new Dictionary<int, DRScene>();
        }

        public DRScene PreviousScene()
        {
            // Sorts all rows by Id and takes the last one with a smaller Id, which is the
            // immediate predecessor. The first scene has none, so the result is null.
            return GameEntry.DataTable.GetDataTable<DRScene>()
                .GetAllDataRows().OrderBy(p => p.Id).LastOrDefault(p => p.Id < Id);
        }
        
        public DRScene NextScene()
        {
            // Takes the first row with a larger Id after sorting, which is the immediate
            // successor. The last scene gets null.
            return GameEntry.DataTable.GetDataTable<DRScene>()
                .GetAllDataRows().OrderBy(p => p.Id).FirstOrDefault(p => p.Id > Id);
        }

    }
}
