/*
 * Loads sprites and one effect prefab through the game's asset loader and keeps each result in
 * memory for reuse. Every loader first checks its own cache and, on a hit, invokes the callback at
 * once, before returning; on a miss it starts an asynchronous load and invokes the callback later,
 * after storing the result. Plate and flag image names come from the DRScene row for the current
 * level, customer images from the caller's path, and burger items from a DRMaterail row. The
 * caches live on one shared instance that SharedInstance creates on first use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BurgerIdle
{
    public class ItemResourceHelper
    {
        /// <summary>
        /// Created on first SharedInstance call. The dictionaries are created only there, so code
        /// that calls the constructor directly gets null caches.
        /// </summary>
        private static ItemResourceHelper instance;
        /// <summary>
        /// Material sprites keyed by DRMaterail row id rather than by image name, so two ids that
        /// share an image each get their own entry.
        /// </summary>
        private Dictionary<int, Sprite> Caches { get; set; }

        private Dictionary<string, Sprite> CustomerCaches { get; set; }

        private Dictionary<string, Sprite> FlagCaches { get; set; }

        private Dictionary<string, Sprite> PlateCaches { get; set; }

        private GameObject CachedBurgerPoint { get; set; }

        /// <summary>
        /// No locking: the first call creates the instance and all four dictionaries, and later
        /// calls return that same object.
        /// </summary>
        public static ItemResourceHelper SharedInstance()
        {
            if(instance == null)
            {
                instance = new ItemResourceHelper();
                instance.Caches = new Dictionary<int, Sprite>();
                instance.CustomerCaches = new Dictionary<string, Sprite>();
                instance.FlagCaches = new Dictionary<string, Sprite>();
                instance.PlateCaches = new Dictionary<string, Sprite>();
            }
            
            return instance;
        }

        public void LoadPlateRes(Action<Sprite> callback)
        {
            // The image name comes from the scene row of the current level, so a level change can
            // select another plate; plates loaded earlier stay cached.
            DRScene sceneData = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRow(GameEntry.PersistentData.GetCurrentLevel());
            if(PlateCaches.ContainsKey(sceneData.PlateImage))
            {
                  callback.Invoke(PlateCaches[sceneData.PlateImage]);
            }
            else 
            {
                GameEntry.Resource.LoadAsset(AssetUtility.GetPackageAsset(sceneData.PlateImage), typeof(Sprite), new GameFramework.Resource.LoadAssetCallbacks(
                (assetName, asset, duration, userData) => {
                    Sprite sprite = asset as Sprite;
                    // Two calls made before the first load finishes both miss the cache and both
                    // load; this check keeps the second completion from throwing on Add. A null
                    // sprite is stored as well, and later hits return it.
                    if(!PlateCaches.ContainsKey(sceneData.PlateImage)) 
                    {
                        PlateCaches.Add(sceneData.PlateImage, sprite);
                    }
                    callback.Invoke(sprite);
                }));
            }
        }

        public void LoadCustomerRes(string imgPath, Action<Sprite> callback)
        {
            if(CustomerCaches.ContainsKey(imgPath))
            {
                  callback.Invoke(CustomerCaches[imgPath]);
            }
            else 
            {
                GameEntry.Resource.LoadAsset(AssetUtility.GetCustomerAssets(imgPath), typeof(Sprite), new GameFramework.Resource.LoadAssetCallbacks(
                (assetName, asset, duration, userData) => {
                    Sprite sprite = asset as Sprite;
                    
                    // A null sprite is passed to the callback but not cached, so the next call for
                    // this path loads again.
                    if(!CustomerCaches.ContainsKey(imgPath) && sprite != null)
                    {
                        CustomerCaches.Add(imgPath, sprite);
                    }
                   
                    callback.Invoke(sprite);
                }));
            }
        }

        public void LoadFlagRes(Action<Sprite> callback)
        {
            DRScene sceneData = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRow(GameEntry.PersistentData.GetCurrentLevel());
            if(FlagCaches.ContainsKey(sceneData.FlagImage))
            {
                  callback.Invoke(FlagCaches[sceneData.FlagImage]);
            }
            else 
            {
                GameEntry.Resource.LoadAsset(AssetUtility.GetFlagAsset(sceneData.FlagImage), typeof(Sprite), new GameFramework.Resource.LoadAssetCallbacks(
                (assetName, asset, duration, userData) => {
                    Sprite sprite = asset as Sprite;
                    
                    if(!FlagCaches.ContainsKey(sceneData.FlagImage)) 
                    {
                        FlagCaches.Add(sceneData.FlagImage, sprite);
                    }
                   
                    callback.Invoke(sprite);
                }));
            }
        }

        public void LoadResource(int resTypeId, Action<Sprite> callback)
        {
            // The material row is read even on a cache hit; its Image field picks the asset only
            // when a load is needed.
            DRMaterail material = GameEntry.DataTable.GetDataTable<DRMaterail>().GetDataRow(resTypeId);
            
            if(Caches.ContainsKey(resTypeId))
            {
                  callback.Invoke(Caches[resTypeId]);
            }
            else 
            {
                GameEntry.Resource.LoadAsset(AssetUtility.GetBurgerItemAsset(material.Image), typeof(Sprite), new GameFramework.Resource.LoadAssetCallbacks(
                (assetName, asset, duration, userData) => {
                    Sprite sprite = asset as Sprite;
                    
                    if(!Caches.ContainsKey(resTypeId)) 
                    {
                        Caches.Add(resTypeId, sprite);
                    }
                   
                    callback.Invoke(sprite);
                }));
            }
        }

        public void LoadBurgerPoint(Action<GameObject> callback)
        {
            // Null counts as not cached, so if a load produced no GameObject the next call loads
            // again.
            if(CachedBurgerPoint != null)
            {
                callback.Invoke(CachedBurgerPoint);
                return;
            }
            // No asset type is passed here, unlike the sprite loaders. Overlapping calls each
            // start a load, and the last one to finish leaves its object in the field.
            GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("Burger_Point"), new GameFramework.Resource.LoadAssetCallbacks(
            (assetName, asset, duration, userData) => 
            {
                CachedBurgerPoint = asset as GameObject;
                callback.Invoke(CachedBurgerPoint);
            }));
        }
    }
}
