// A replacement of the Game Framework: data tables, config and localization, read from text assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameFramework.DataTable
{
    public interface IDataRow
    {
        int Id { get; }
        void ParseDataRow(string dataRowText);
    }

    /// <summary>The rows of one table, in the order of the file.</summary>
    public interface IDataTable<T> : IEnumerable<T> where T : IDataRow
    {
        int Count { get; }
        /// <summary>The row with that id, or null.</summary>
        T GetDataRow(int id);
        /// <summary>The first row that matches, or null.</summary>
        T GetDataRow(Predicate<T> condition);
        /// <summary>Every row that matches, in table order; empty when none does.</summary>
        T[] GetDataRows(Predicate<T> condition);
        T[] GetAllDataRows();
    }
}

namespace GameFramework.Config
{
    /// <summary>Reads "key&lt;TAB&gt;value" lines; empty lines and lines starting with '#' are skipped.</summary>
    internal static class KeyValueText
    {
        public static IEnumerable<KeyValuePair<string, string>> Parse(string text)
        {
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                int tab = line.IndexOf('\t');
                if (tab < 0)
                {
                    throw new GameFrameworkException(Utility.Text.Format("Line '{0}' has no tab between key and value.", line));
                }
                yield return new KeyValuePair<string, string>(line.Substring(0, tab).Trim(), line.Substring(tab + 1).Trim());
            }
        }
    }
}

namespace GameFramework.Localization
{
    public enum Language
    {
        English,
        German,
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework;
    using GameFramework.Config;
    using GameFramework.DataTable;
    using GameFramework.Localization;
    using GameFramework.Resource;

    internal interface IRowTable
    {
        void AddRows(string text, string dataTableName);
    }

    internal sealed class RowTable<T> : IDataTable<T>, IRowTable where T : class, IDataRow, new()
    {
        private readonly List<T> m_Rows = new List<T>();
        private readonly Dictionary<int, T> m_RowsById = new Dictionary<int, T>();

        public int Count => m_Rows.Count;

        public T GetDataRow(int id) => m_RowsById.TryGetValue(id, out T row) ? row : null;

        public T GetDataRow(Predicate<T> condition) => m_Rows.Find(condition);

        public T[] GetDataRows(Predicate<T> condition) => m_Rows.FindAll(condition).ToArray();

        public T[] GetAllDataRows() => m_Rows.ToArray();

        public IEnumerator<T> GetEnumerator() => m_Rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>One row per non-empty line that does not start with '#'.</summary>
        public void AddRows(string text, string dataTableName)
        {
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                T row = new T();
                row.ParseDataRow(line);
                if (!m_RowsById.TryAdd(row.Id, row))
                {
                    throw new GameFrameworkException(Utility.Text.Format("Row id '{0}' is twice in data table '{1}'.", row.Id, dataTableName));
                }
                m_Rows.Add(row);
            }
        }
    }

    /// <summary>A text asset that a component loads, and what it hands back in its events.</summary>
    internal sealed class TextLoadInfo
    {
        public string Name;
        public Type RowType;
        public object UserData;
    }

    public sealed class DataTableComponent : GameFrameworkComponent
    {
        private readonly Dictionary<Type, object> m_Tables = new Dictionary<Type, object>();

        /// <summary>The loaded table of that row type, or null.</summary>
        public IDataTable<T> GetDataTable<T>() where T : IDataRow
        {
            // Tables here are keyed only by row type, so only one table of each row type exists at
            // a time; Game Framework also keys tables by a name, through GetDataTable<T>(string
            // name), so several tables can share a row type.
            return m_Tables.TryGetValue(typeof(T), out object table) ? (IDataTable<T>)table : null;
        }

        /// <summary>
        /// Loads the text asset on a later frame and makes a table of rows of dataRowType (a class with a public
        /// parameterless constructor) from it, replacing a table of that type loaded before; then fires
        /// LoadDataTableSuccessEventArgs or LoadDataTableFailureEventArgs with this name and user data.
        /// </summary>
        public void LoadDataTable(Type dataRowType, string dataTableName, string dataTableAssetName, int priority, object userData)
        {
            if (dataRowType == null || !typeof(IDataRow).IsAssignableFrom(dataRowType))
            {
                throw new GameFrameworkException(Utility.Text.Format("Data row type '{0}' is invalid.", dataRowType));
            }
            GameEntry.GetComponent<ResourceComponent>().LoadAsset(dataTableAssetName, typeof(TextAsset), priority,
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure),
                new TextLoadInfo { Name = dataTableName, RowType = dataRowType, UserData = userData });
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            TextLoadInfo info = (TextLoadInfo)userData;
            IRowTable table = (IRowTable)Activator.CreateInstance(typeof(RowTable<>).MakeGenericType(info.RowType));
            try
            {
                table.AddRows(((TextAsset)asset).text, info.Name);
            }
            catch (Exception exception)
            {
                OnLoadFailure(assetName, LoadResourceStatus.AssetError, exception.ToString(), userData);
                return;
            }
            m_Tables[info.RowType] = table;

            LoadDataTableSuccessEventArgs e = ReferencePool.Acquire<LoadDataTableSuccessEventArgs>();
            e.DataTableName = info.Name;
            e.UserData = info.UserData;
            GameEntry.Fire(this, e);
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            TextLoadInfo info = (TextLoadInfo)userData;
            Log.Warning("Load data table failure, asset name '{0}', error message '{1}'.", assetName, errorMessage);
            LoadDataTableFailureEventArgs e = ReferencePool.Acquire<LoadDataTableFailureEventArgs>();
            e.DataTableName = info.Name;
            e.DataTableAssetName = assetName;
            e.ErrorMessage = errorMessage;
            e.UserData = info.UserData;
            GameEntry.Fire(this, e);
        }
    }

    /// <summary>Config values from "key&lt;TAB&gt;value" text; a value loaded later replaces one of the same key.</summary>
    public sealed class ConfigComponent : GameFrameworkComponent
    {
        private readonly Dictionary<string, string> m_Configs = new Dictionary<string, string>();

        public void LoadConfig(string configName, string configAssetName, int priority, object userData)
        {
            GameEntry.GetComponent<ResourceComponent>().LoadAsset(configAssetName, typeof(TextAsset), priority,
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure), new TextLoadInfo { Name = configName, UserData = userData });
        }

        public int GetInt(string configName) => int.Parse(GetValue(configName), CultureInfo.InvariantCulture);

        private string GetValue(string configName)
        {
            if (!m_Configs.TryGetValue(configName, out string value))
            {
                throw new GameFrameworkException(Utility.Text.Format("Config '{0}' does not exist.", configName));
            }
            return value;
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            TextLoadInfo info = (TextLoadInfo)userData;
            try
            {
                foreach (KeyValuePair<string, string> pair in KeyValueText.Parse(((TextAsset)asset).text))
                {
                    // Assigning by key lets a later load overwrite a value that is already stored;
                    // Game Framework's ConfigManager.AddConfig instead returns false for a name
                    // that already exists and keeps the first value.
                    m_Configs[pair.Key] = pair.Value;
                }
            }
            catch (GameFrameworkException exception)
            {
                OnLoadFailure(assetName, LoadResourceStatus.AssetError, exception.Message, userData);
                return;
            }

            LoadConfigSuccessEventArgs e = ReferencePool.Acquire<LoadConfigSuccessEventArgs>();
            e.ConfigName = info.Name;
            e.UserData = info.UserData;
            GameEntry.Fire(this, e);
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            TextLoadInfo info = (TextLoadInfo)userData;
            Log.Warning("Load config failure, asset name '{0}', error message '{1}'.", assetName, errorMessage);
            LoadConfigFailureEventArgs e = ReferencePool.Acquire<LoadConfigFailureEventArgs>();
            e.ConfigName = info.Name;
            e.ConfigAssetName = assetName;
            e.ErrorMessage = errorMessage;
            e.UserData = info.UserData;
            GameEntry.Fire(this, e);
        }
    }

    /// <summary>
    /// Localized strings from "key&lt;TAB&gt;value" dictionary text ("\n" in a value is a line break); a dictionary
    /// loaded later replaces the strings of the same keys, so loading the new language's dictionary switches the text.
    /// </summary>
    public sealed class LocalizationComponent : GameFrameworkComponent
    {
        private readonly Dictionary<string, string> m_Strings = new Dictionary<string, string>();

        public Language Language { get; set; } = Language.English;

        public void LoadDictionary(string dictionaryName, string dictionaryAssetName, int priority, object userData)
        {
            GameEntry.GetComponent<ResourceComponent>().LoadAsset(dictionaryAssetName, typeof(TextAsset), priority,
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure), new TextLoadInfo { Name = dictionaryName, UserData = userData });
        }

        /// <summary>The string of the key, or "&lt;NoKey&gt;key" when the dictionary lacks it.</summary>
        public string GetString(string key)
        {
            return m_Strings.TryGetValue(key, out string value) ? value : "<NoKey>" + key;
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            TextLoadInfo info = (TextLoadInfo)userData;
            try
            {
                foreach (KeyValuePair<string, string> pair in KeyValueText.Parse(((TextAsset)asset).text))
                {
                    // Assigning by key overwrites an existing string; Game Framework's
                    // LocalizationManager.AddRawString instead returns false for a key already
                    // present and keeps the first string.
                    m_Strings[pair.Key] = pair.Value.Replace("\\n", "\n");
                }
            }
            catch (GameFrameworkException exception)
            {
                OnLoadFailure(assetName, LoadResourceStatus.AssetError, exception.Message, userData);
                return;
            }

            LoadDictionarySuccessEventArgs e = ReferencePool.Acquire<LoadDictionarySuccessEventArgs>();
            e.DictionaryName = info.Name;
            e.UserData = info.UserData;
            GameEntry.Fire(this, e);
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            TextLoadInfo info = (TextLoadInfo)userData;
            Log.Warning("Load dictionary failure, asset name '{0}', error message '{1}'.", assetName, errorMessage);
            LoadDictionaryFailureEventArgs e = ReferencePool.Acquire<LoadDictionaryFailureEventArgs>();
            e.DictionaryName = info.Name;
            e.DictionaryAssetName = assetName;
            e.ErrorMessage = errorMessage;
            e.UserData = info.UserData;
            GameEntry.Fire(this, e);
        }
    }
}
