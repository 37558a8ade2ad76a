/*
 * Holds one customer part row, with a category from the nested enum, a Sex, a SceneId and up to
 * two images. The image cell is split on commas, so a part can carry a second image next to its
 * main one.
 */
using System.Collections.Generic;
using GameFramework.DataTable;

namespace BurgerIdle
{
    public class DRParts : IDataRow
    {
        /// <summary>
        /// Body parts use values 1 to 9 and accessories start at 100.
        /// </summary>
        public enum CustomerPartCategory
        {
            // BUDDY
            Hair = 1,
            Face = 2,
            EyeBrow = 3,
            Eye = 4,
            Mouth = 5,
            ShortBody = 6,
            TallBody = 7,
            Clothes = 8,
            Trousers = 9,

            // BUDDY Accessory
            Neckless = 100,
            HeadWear = 101,
            Glass = 102,
        }
        
        public int Id
        {
            get;
            private set;
        }

        public CustomerPartCategory PartCategory
        {
            get;
            private set;
        }
        
        public int Sex
        {
            get;
            private set;
        }

        public int SceneId
        {
            get;
            private set;
        }

        public string Image
        {
            get;
            private set;
        }
        
        public string SecondImage
        {
            get;
            private set;
        }

        public string ChangedImage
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
            // The integer is cast without a check, so a value outside the enum is kept as is.
            PartCategory = (CustomerPartCategory)int.Parse(dataDatas[index++]);
            Sex = int.Parse(dataDatas[index++]);
            SceneId = int.Parse(dataDatas[index++]);

            string[] images = dataDatas[index++].Split(',');
            Image = images[0];
            // SecondImage is set only when the cell has exactly two comma-separated names; one
            // name leaves it null, and with three or more only the first is kept, in Image.
            if (images.Length == 2)
            {
                SecondImage = images[1];
            }
            
            ChangedImage = dataDatas[index++];
        }
        
        void AvoidJIT()
        {
            new Dictionary<int, DRParts>();
        }
    }
}
