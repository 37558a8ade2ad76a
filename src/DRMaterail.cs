/*
 * Holds one material row and exposes it through small accessors, one of which writes its lock
 * state to GameEntry.PersistentData by Id. ClassType comes from ResourceClass through the static
 * using, and DRBurger compares it with Cover to keep or drop a material.
 */
using System.Collections.Generic;
using GameFramework.DataTable;
using static BurgerIdle.ResourceClass;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRMaterail : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public ClassType Type
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Image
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

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            index++;

            Id = int.Parse(dataDatas[index++]);
            // Cast without a range check, so any integer is kept.
            Type = (ClassType)int.Parse(dataDatas[index++]);
            Name = dataDatas[index++];
            Image = dataDatas[index++];
            Level = int.Parse(dataDatas[index++]);
            // DRBurger adds this price only when it is above zero and Level is at or below the
            // burger's level.
            Price = new BigInteger(dataDatas[index++]);
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRMaterail>();
        }

        public string GetImagePath()
        {
            return Image;
        }

        public string GetUnlockItemName()
        {
            return Name;
        }

        public int GetItemId()
        {
            return Id;
        }

        /// <summary>
        /// Returns the same path as GetImagePath.
        /// </summary>
        public string GetUnlockItemPath()
        {
            return GetImagePath();
        }

        public void UpdateLockState(bool state)
        {
            GameEntry.PersistentData.SetMaterialLockState(Id, state);
        }

        /// <summary>
        /// Returns false for every material row.
        /// </summary>
        public bool IsDecoration()
        {
            return false;
        }
    }
}
