/*
 * Loads the startup configuration, data tables, localization dictionary and main font, then
 * switches to the scene-change procedure. Each request adds a key such as "DataTable.Burger" to
 * m_LoadedFlag with the value false, and the success handlers or the font callback set it to true.
 * OnUpdate polls these flags every frame and moves on only when all of them are true, storing the
 * scene id read from config as the next scene. Failures are only logged, so a failed item keeps
 * its flag false and the procedure keeps waiting.
 */
using GameFramework;
using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Procedure;
using GameFramework.Resource;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class ProcedurePreload : ProcedureBase
    {
        /// <summary>
        /// Keys are a kind prefix plus the asset name. A value of false means the item is still
        /// loading or has failed.
        /// </summary>
        private Dictionary<string, bool> m_LoadedFlag = new Dictionary<string, bool>();

        public override bool UseNativeDialog => true;

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);
            // Handlers are registered before any load starts, so the completion events of these
            // loads reach them.
            GameEntry.Event.Subscribe(LoadConfigSuccessEventArgs.EventId, OnLoadConfigSuccess);
            GameEntry.Event.Subscribe(LoadConfigFailureEventArgs.EventId, OnLoadConfigFailure);
            GameEntry.Event.Subscribe(LoadDataTableSuccessEventArgs.EventId, OnLoadDataTableSuccess);
            GameEntry.Event.Subscribe(LoadDataTableFailureEventArgs.EventId, OnLoadDataTableFailure);
            GameEntry.Event.Subscribe(LoadDictionarySuccessEventArgs.EventId, OnLoadDictionarySuccess);
            GameEntry.Event.Subscribe(LoadDictionaryFailureEventArgs.EventId, OnLoadDictionaryFailure);

            // Cleared on every entry because Dictionary.Add throws on a key that already exists.
            m_LoadedFlag.Clear();

            PreloadResources();
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            GameEntry.Event.Unsubscribe(LoadConfigSuccessEventArgs.EventId, OnLoadConfigSuccess);
            GameEntry.Event.Unsubscribe(LoadConfigFailureEventArgs.EventId, OnLoadConfigFailure);
            GameEntry.Event.Unsubscribe(LoadDataTableSuccessEventArgs.EventId, OnLoadDataTableSuccess);
            GameEntry.Event.Unsubscribe(LoadDataTableFailureEventArgs.EventId, OnLoadDataTableFailure);
            GameEntry.Event.Unsubscribe(LoadDictionarySuccessEventArgs.EventId, OnLoadDictionarySuccess);
            GameEntry.Event.Unsubscribe(LoadDictionaryFailureEventArgs.EventId, OnLoadDictionaryFailure);

            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // Any false flag, whether pending or failed, ends this frame's check.
            foreach (KeyValuePair<string, bool> loadedFlag in m_LoadedFlag)
            {
                if (!loadedFlag.Value)
                {
                    return;
                }
            }

            // This is read only after all flags are true, so DefaultConfig has loaded by now.
            // "Scene.Main" gives the scene id handed on to ProcedureChangeScene.
            procedureOwner.SetData<VarInt>(Constant.ProcedureData.NextSceneId, GameEntry.Config.GetInt("Scene.Main"));

            ChangeState<ProcedureChangeScene>(procedureOwner);
        }

        /// <summary>
        /// Each name may appear only once per kind, since a repeated key would make Dictionary.Add
        /// throw.
        /// </summary>
        private void PreloadResources()
        {
            LoadConfig("DefaultConfig");
            LoadDataTable("Scene");
            LoadDataTable("Entity");
            LoadDataTable("Materail");
            LoadDataTable("Burger");
            LoadDataTable("Customer");
            LoadDataTable("Param");
            LoadDataTable("PlayerLevel");
            LoadDataTable("CustomerUpgrade");
            LoadDataTable("PriceUpgrade");
            LoadDataTable("SpeedUpgrade");
            LoadDataTable("UIForm");
            LoadDataTable("BurgerPrefab");
            LoadDataTable("Parts");
            LoadDataTable("Earning");
            LoadDataTable("Coin");
            LoadDataTable("Diamond");
            LoadDataTable("VipLevel");
            LoadDataTable("SuperBurgerLevel");
            LoadDataTable("IAP");
            LoadDataTable("Sound");
            LoadDataTable("Music");
            LoadDataTable("Task");
            LoadDataTable("Acheive");
            LoadDataTable("Map");
            LoadDataTable("Treasure");
            LoadDataTable("Challenge");
            LoadDataTable("ChallengeTask");
            LoadDataTable("ChallengeItem");
            LoadDictionary("Default");
            LoadFont("ARLRDBD");
        }
        private void LoadConfig(string configName)
        {
            // The key format must match the one built in OnLoadConfigSuccess, or the flag never
            // turns true.
            m_LoadedFlag.Add(Utility.Text.Format("Config.{0}", configName), false);
            GameEntry.Config.LoadConfig(configName, this);
        }

        private void LoadDataTable(string dataTableName)
        {
            m_LoadedFlag.Add(Utility.Text.Format("DataTable.{0}", dataTableName), false);
            // Passing this as user data lets the handlers ignore events from loads started
            // elsewhere.
            GameEntry.DataTable.LoadDataTable(dataTableName, this);
        }

        private void LoadDictionary(string dictionaryName)
        {
            m_LoadedFlag.Add(Utility.Text.Format("Dictionary.{0}", dictionaryName), false);
            GameEntry.Localization.LoadDictionary(dictionaryName, this);
        }

        private void LoadFont(string fontName)
        {
            m_LoadedFlag.Add(Utility.Text.Format("Font.{0}", fontName), false);
            // The font uses direct callbacks instead of events. On success the callback both marks
            // the font loaded and installs it as the main font.
            GameEntry.Resource.LoadAsset(AssetUtility.GetFontAsset(fontName), Constant.AssetPriority.FontAsset, new LoadAssetCallbacks(
                (assetName, asset, duration, userData) =>
                {
                    m_LoadedFlag[Utility.Text.Format("Font.{0}", fontName)] = true;
                    LocalizeFormatHelper.SetMainFont((Font)asset);
                    Log.Info("Load font '{0}' OK.", fontName);
                },

                (assetName, status, errorMessage, userData) =>
                {
                    // On failure only the log is written, and the font flag stays false.
                    Log.Error("Can not load font '{0}' from '{1}' with error message '{2}'.", fontName, assetName, errorMessage);
                }));
        }

        private void OnLoadConfigSuccess(object sender, GameEventArgs e)
        {
            LoadConfigSuccessEventArgs ne = (LoadConfigSuccessEventArgs)e;
            // Events carrying other user data belong to other loaders and are skipped.
            if (ne.UserData != this)
            {
                return;
            }
            // The config name from the event rebuilds the same key that LoadConfig added.
            m_LoadedFlag[Utility.Text.Format("Config.{0}", ne.ConfigName)] = true;
            Log.Info("Load config '{0}' OK.", ne.ConfigName);
        }

        private void OnLoadConfigFailure(object sender, GameEventArgs e)
        {
            LoadConfigFailureEventArgs ne = (LoadConfigFailureEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }
            // Only logged, so the config flag stays false and OnUpdate keeps waiting.
            Log.Error("Can not load config '{0}' from '{1}' with error message '{2}'.", ne.ConfigName, ne.ConfigAssetName, ne.ErrorMessage);
        }

        private void OnLoadDataTableSuccess(object sender, GameEventArgs e)
        {
            LoadDataTableSuccessEventArgs ne = (LoadDataTableSuccessEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }
            // The table name from the event rebuilds the key that LoadDataTable added.
            m_LoadedFlag[Utility.Text.Format("DataTable.{0}", ne.DataTableName)] = true;
            Log.Info("Load data table '{0}' OK.", ne.DataTableName);
        }

        private void OnLoadDataTableFailure(object sender, GameEventArgs e)
        {
            LoadDataTableFailureEventArgs ne = (LoadDataTableFailureEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }
            // Only logged, so the table's flag stays false and OnUpdate keeps waiting.
            Log.Error("Can not load data table '{0}' from '{1}' with error message '{2}'.", ne.DataTableName, ne.DataTableAssetName, ne.ErrorMessage);
        }

        private void OnLoadDictionarySuccess(object sender, GameEventArgs e)
        {
            LoadDictionarySuccessEventArgs ne = (LoadDictionarySuccessEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }
            // The dictionary name from the event rebuilds the key that LoadDictionary added.
            m_LoadedFlag[Utility.Text.Format("Dictionary.{0}", ne.DictionaryName)] = true;
            Log.Info("Load dictionary '{0}' OK.", ne.DictionaryName);
        }

        private void OnLoadDictionaryFailure(object sender, GameEventArgs e)
        {
            LoadDictionaryFailureEventArgs ne = (LoadDictionaryFailureEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }
            // Only logged, so the dictionary flag stays false and OnUpdate keeps waiting.
            Log.Error("Can not load dictionary '{0}' from '{1}' with error message '{2}'.", ne.DictionaryName, ne.DictionaryAssetName, ne.ErrorMessage);
        }
    }
}
