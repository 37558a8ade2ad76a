using System.Collections.Generic;
using GameFramework.DataTable;

namespace BurgerIdle
{
    /// <summary>
    /// Row of the UIForm table, one per UIFormId value. Columns after the skipped column 0: Id, a
    /// description (skipped), AssetName, UIGroupName, AllowMultiInstance, PauseCoveredUIForm.
    /// </summary>
    public class DRUIForm : IDataRow
    {
        public int Id { get; private set; }

        /// <summary>
        /// Form asset name, turned into a path by AssetUtility.GetUIFormAsset.
        /// </summary>
        public string AssetName { get; private set; }

        public string UIGroupName { get; private set; }

        public bool AllowMultiInstance { get; private set; }

        /// <summary>
        /// Whether opening this form pauses the forms it covers.
        /// </summary>
        public bool PauseCoveredUIForm { get; private set; }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            index++;

            Id = int.Parse(dataDatas[index++]);
            index++;
            AssetName = dataDatas[index++];
            UIGroupName = dataDatas[index++];
            AllowMultiInstance = bool.Parse(dataDatas[index++]);
            PauseCoveredUIForm = bool.Parse(dataDatas[index++]);
        }

        void AvoidJIT()
        {
            new Dictionary<int, DRUIForm>();
        }
    }
}
