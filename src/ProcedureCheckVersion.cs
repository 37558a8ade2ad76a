using GameFramework;
using GameFramework.Fsm;
using GameFramework.Procedure;
using GameFramework.Resource;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Reads the build info, then the version info at its CheckVersionUrl (a file that ships with
    /// the game), and moves on to the preload. A forced update is only logged, since the game is
    /// not updated from here.
    /// </summary>
    public class ProcedureCheckVersion : ProcedureBase
    {
        private const string BuildInfoName = "BuildInfo";

        private bool m_CheckVersionComplete = false;

        public override bool UseNativeDialog => true;

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);
            m_CheckVersionComplete = false;
            GameEntry.Resource.LoadAsset(AssetUtility.GetConfigAsset(BuildInfoName), new LoadAssetCallbacks(OnLoadBuildInfoSuccess, OnLoadFailure));
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);
            if (!m_CheckVersionComplete)
            {
                return;
            }

            ChangeState<ProcedurePreload>(procedureOwner);
        }

        private void OnLoadBuildInfoSuccess(string assetName, object asset, float duration, object userData)
        {
            BuildInfo buildInfo = Utility.Json.ToObject<BuildInfo>(((TextAsset)asset).text);
            Log.Info("Game version '{0}'.", buildInfo.GameVersion);
            GameEntry.Resource.LoadAsset(buildInfo.CheckVersionUrl, new LoadAssetCallbacks(
                (versionAssetName, versionAsset, versionDuration, versionUserData) =>
                {
                    VersionInfo versionInfo = Utility.Json.ToObject<VersionInfo>(((TextAsset)versionAsset).text);
                    if (versionInfo.ForceGameUpdate)
                    {
                        Log.Warning(string.Format("Game version '{0}' is out of date: force update to '{1}' from '{2}'.", buildInfo.GameVersion, versionInfo.LatestGameVersion, versionInfo.GameUpdateUrl));
                    }
                    m_CheckVersionComplete = true;
                }, OnLoadFailure));
        }

        /// <summary>
        /// Without build or version info the game goes on with what it has.
        /// </summary>
        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            Log.Warning(string.Format("Can not check version with '{0}': {1}", assetName, errorMessage));
            m_CheckVersionComplete = true;
        }
    }
}
