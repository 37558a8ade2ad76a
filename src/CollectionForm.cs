/*
 * Fills a boss collection screen with UI prefabs each time the form opens, loading final-boss
 * challenges into BigBosses and all other challenges into one SmallBosses array per scene. A
 * challenge counts as unlocked when its id is at or below the previous boss id stored for its
 * scene. Unlocked challenges load their normal prefab, and locked ones load a "_Block" (big) or
 * "_Shade" (small) variant. Loads are asynchronous: each callback creates an instance under its
 * slot and records both the instance and the asset. OnClose then destroys those instances and
 * unloads those assets.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Resource;
using GameFramework.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BurgerIdle
{
    public class CollectionForm : UGuiForm
    {
        /// <summary>
        /// Indexed by SceneId - 1, so the final boss of scene 1 goes into element 0.
        /// </summary>
        public Transform[] BigBosses;

        /// <summary>
        /// One slot array per scene, chosen by scene id 1 to 8. Each array needs at least as many
        /// slots as that scene has non-final challenges.
        /// </summary>
        public Transform[] SmallBosses1;
        public Transform[] SmallBosses2;
        public Transform[] SmallBosses3;
        public Transform[] SmallBosses4;
        public Transform[] SmallBosses5;
        public Transform[] SmallBosses6;
        public Transform[] SmallBosses7;
        public Transform[] SmallBosses8;
        /// <summary>
        /// Instances created by load callbacks, destroyed in OnClose.
        /// </summary>
        private List<GameObject> mCachedObjects = new List<GameObject>();
        /// <summary>
        /// Each asset that was shown, kept so OnClose can unload it.
        /// </summary>
        private List<object> mLoadedAssets = new List<object>();
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Initialization.
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Called when interface is opened.
            InitAllBossesStatus();
        }

        protected void InitAllBossesStatus()
        {
            // Both coroutines run side by side, so big and small loads interleave frame by frame.
            StartCoroutine(LoadBigBossesCo());
            StartCoroutine(LoadSmallBossesCo());
        }

        private IEnumerator LoadBigBossesCo()
        {
            DRChallenge[] challenges = GameEntry.DataTable.GetDataTable<DRChallenge>().GetDataRows(p => p.FinalBoss);
            foreach (var challenge in challenges)
            {
                int previousBossId = GameEntry.PersistentData.GetPrevBossId(challenge.SceneId);
                // Example: with a previous boss id of 1005, challenge 1003 is unlocked and
                // challenge 1007 is locked.
                bool isActive = challenge.Id <= previousBossId;

                LoadBossAsset(BigBosses[challenge.SceneId - 1], challenge.UIPrefab, isActive, true);
                // Waiting one frame between bosses spreads the load requests over several frames.
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator LoadSmallBossesCo()
        {
            IDataTable<DRScene> scenes = GameEntry.DataTable.GetDataTable<DRScene>();
            Transform[][] smallBosses = {
				SmallBosses1,
				SmallBosses2,
			    SmallBosses3,
				SmallBosses4,
				SmallBosses5,
				SmallBosses6,
				SmallBosses7,
				SmallBosses8,
			};

            foreach (var drScene in scenes)
            {
                int previousBossId = GameEntry.PersistentData.GetPrevBossId(drScene.Id);
                // The i-th row returned here fills the i-th slot of the scene's array, so the slot
                // order follows the data table's row order.
                DRChallenge[] challenges = GameEntry.DataTable.GetDataTable<DRChallenge>().GetDataRows(p => !p.FinalBoss && p.SceneId == drScene.Id);

                // Scene id 3 gives index 2, which is SmallBosses3.
                int index = drScene.Id - 1;
                Transform[] smallBoss = smallBosses[index];

                for (int i = 0; i < challenges.Length; i++)
                {
                    DRChallenge challenge = challenges[i];

                    bool isActive = challenge.Id <= previousBossId;

                    LoadBossAsset(smallBoss[i], challenge.UIPrefab, isActive);
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        private void LoadBossAsset(Transform container, string prefab, bool isActive = true, bool isBigBoss = false)
        {
            // Example: prefab "X" gives "X" when unlocked, "X_Block" when a locked big boss, and
            // "X_Shade" when a locked small boss.
            string prefabName = prefab + (isActive ? "" : (isBigBoss ? "_Block" : "_Shade"));
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets(prefabName), typeof(GameObject), new LoadAssetCallbacks((assetName, asset, duration, userData) =>
            {
                // A load that lands after the form has closed is released, not shown.
                if (!gameObject.activeSelf)
                {
                    GameEntry.Resource.UnloadAsset(asset);
                    return;
                }
                GameObject prefabObject = (GameObject)asset;
                // The instance is parented under the slot, and both lists grow together for each
                // load that is shown.
                var go = Instantiate(prefabObject, container.transform);
                mCachedObjects.Add(go);
                mLoadedAssets.Add(asset);
            }));

            if (isBigBoss)
            {
                // The name images sit under the slot's parent, and inactive children are searched
                // too. They are switched right away, without waiting for the asset load.
                var trans = container.parent.gameObject.GetComponentsInChildren<Transform>(true);
                var imageName = trans.FirstOrDefault(p => p.name == "Image_Name");
                var imageNameBlock = trans.FirstOrDefault(p => p.name == "Image_Name_Block");
                imageName.gameObject.SetActive(isActive);
                imageNameBlock.gameObject.SetActive(!isActive);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Called when interface is paused.
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Called when interface is resumed.
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Called when interface need update.
        }

        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            // The list is cleared after destroying so that a reopened form starts with no stale
            // entries.
            for (int i = mCachedObjects.Count - 1; i >= 0; i--)
            {
                Destroy(mCachedObjects[i]);
            }
            mCachedObjects.Clear();
            // Unloads once per recorded load. Callbacks that arrived after close have already
            // released their own asset.
            foreach (var asset in mLoadedAssets)
            {
                GameEntry.Resource.UnloadAsset(asset);
            }
            mLoadedAssets.Clear();
        }
    }
}
