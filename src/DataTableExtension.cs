using System;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public static class DataTableExtension
    {
        private const string DataRowClassPrefixName = "BurgerIdle.DR";
        private static readonly string[] DataSplitSeparators = new string[] { "\t" };

        /// <summary>
        /// Loads the table file of that name into rows of the class DR + name. The name is passed on
        /// unchanged, so the load events carry the name the caller used.
        /// </summary>
        public static void LoadDataTable(this DataTableComponent dataTableComponent, string dataTableName, object userData = null)
        {
            Type dataRowType = typeof(DataTableExtension).Assembly.GetType(DataRowClassPrefixName + dataTableName);
            if (dataRowType == null)
            {
                Log.Warning("Can not get data row type with class name '{0}'.", DataRowClassPrefixName + dataTableName);
                return;
            }

            dataTableComponent.LoadDataTable(dataRowType, dataTableName, AssetUtility.GetDataTableAsset(dataTableName), Constant.AssetPriority.DataTableAsset, userData);
        }

        /// <summary>
        /// Columns are tab-separated; column 0 is the comment column every row class skips.
        /// </summary>
        public static string[] SplitDataRow(this string dataRowText)
        {
            return dataRowText.Split(DataSplitSeparators, StringSplitOptions.None);
        }
    }
}
