using UnityEngine;

namespace BurgerIdle
{
    /// <summary>
    /// Localized text for labels: GetLocalizedString looks a key up in the loaded dictionary, and
    /// FormatValue puts a value into such a text's {0}.
    /// </summary>
    public static class LocalizeFormatHelper
    {
        /// <summary>
        /// Font that every localized label uses, set once the main font has loaded.
        /// </summary>
        public static Font MainFont { get; private set; }

        public static void SetMainFont(Font font)
        {
            MainFont = font;
        }

        /// <summary>
        /// A key missing from the dictionary comes back as it is, so a text that is no key (such
        /// as a store's error message) shows unchanged.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            string text = GameEntry.Localization.GetString(key);
            return text.StartsWith("<NoKey>", System.StringComparison.Ordinal) ? key : text;
        }

        public static string FormatValue(string format, int value)
        {
            return string.Format(format, value);
        }

        /// <summary>
        /// Formats the value with numberFormat first, e.g. 1.5 with "#,###.##" gives "1.5", then
        /// puts it into the format.
        /// </summary>
        public static string FormatValue(string format, decimal value, string numberFormat)
        {
            return string.Format(format, value.ToString(numberFormat));
        }
    }
}
