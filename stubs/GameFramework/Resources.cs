// A replacement of the Game Framework: asynchronous asset loading through the editor's asset database.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.Resource
{
    /// <summary>
    /// Only two of Game Framework's load statuses exist here, and the loader below only ever
    /// reports NotExist.
    /// </summary>
    public enum LoadResourceStatus
    {
        NotExist,
        AssetError,
    }

    public delegate void LoadAssetSuccessCallback(string assetName, object asset, float duration, object userData);

    public delegate void LoadAssetFailureCallback(string assetName, LoadResourceStatus status, string errorMessage, object userData);

    public sealed class LoadAssetCallbacks
    {
        public LoadAssetCallbacks(LoadAssetSuccessCallback loadAssetSuccessCallback)
            : this(loadAssetSuccessCallback, null)
        {
        }

        public LoadAssetCallbacks(LoadAssetSuccessCallback loadAssetSuccessCallback, LoadAssetFailureCallback loadAssetFailureCallback)
        {
            if (loadAssetSuccessCallback == null)
            {
                throw new GameFrameworkException("Load asset success callback is invalid.");
            }
            LoadAssetSuccessCallback = loadAssetSuccessCallback;
            LoadAssetFailureCallback = loadAssetFailureCallback;
        }

        public LoadAssetSuccessCallback LoadAssetSuccessCallback { get; }

        public LoadAssetFailureCallback LoadAssetFailureCallback { get; }
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework;
    using GameFramework.Resource;

    /// <summary>
    /// LoadAsset reads the asset with UnityEditor.AssetDatabase.LoadAssetAtPath on a later frame than the call, and then
    /// calls back once: success with the asset, or failure (status NotExist) when nothing is there. Requests are served
    /// in the order they were made.
    /// </summary>
    public sealed class ResourceComponent : GameFrameworkComponent
    {
        private sealed class LoadTask
        {
            public int Frame;
            public string AssetName;
            public Type AssetType;
            public LoadAssetCallbacks Callbacks;
            public object UserData;
        }

        private readonly List<LoadTask> m_Tasks = new List<LoadTask>();

        public void LoadAsset(string assetName, LoadAssetCallbacks loadAssetCallbacks)
        {
            LoadAsset(assetName, null, 0, loadAssetCallbacks, null);
        }

        public void LoadAsset(string assetName, Type assetType, LoadAssetCallbacks loadAssetCallbacks)
        {
            LoadAsset(assetName, assetType, 0, loadAssetCallbacks, null);
        }

        public void LoadAsset(string assetName, Type assetType, LoadAssetCallbacks loadAssetCallbacks, object userData)
        {
            LoadAsset(assetName, assetType, 0, loadAssetCallbacks, userData);
        }

        public void LoadAsset(string assetName, int priority, LoadAssetCallbacks loadAssetCallbacks)
        {
            LoadAsset(assetName, null, priority, loadAssetCallbacks, null);
        }

        /// <summary>A null asset type loads what the file's extension names (a GameObject for a .prefab view, a Font for a .ttf).</summary>
        public void LoadAsset(string assetName, Type assetType, int priority, LoadAssetCallbacks loadAssetCallbacks, object userData)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                throw new GameFrameworkException("Asset name is invalid.");
            }
            if (loadAssetCallbacks == null)
            {
                throw new GameFrameworkException("Load asset callbacks is invalid.");
            }
            // The priority is not stored, so waiting loads run in request order; Game Framework's
            // loader orders its waiting tasks by priority.
            m_Tasks.Add(new LoadTask
            {
                Frame = Time.frameCount,
                AssetName = assetName,
                AssetType = assetType,
                Callbacks = loadAssetCallbacks,
                UserData = userData,
            });
        }

        /// <summary>Assets read from files are not held, so there is nothing to release.</summary>
        public void UnloadAsset(object asset)
        {
        }

        private void Update()
        {
            int frame = Time.frameCount;
            for (int i = 0; i < m_Tasks.Count;)
            {
                LoadTask task = m_Tasks[i];
                if (task.Frame >= frame)
                {
                    i++;
                    continue;
                }
                m_Tasks.RemoveAt(i);
                Run(task);
            }
        }

        private static void Run(LoadTask task)
        {
            UnityEngine.Object asset = UnityEditor.AssetDatabase.LoadAssetAtPath(task.AssetName, task.AssetType);
            if (asset == null)
            {
                string errorMessage = Utility.Text.Format("Can not load asset '{0}'.", task.AssetName);
                if (task.Callbacks.LoadAssetFailureCallback != null)
                {
                    task.Callbacks.LoadAssetFailureCallback(task.AssetName, LoadResourceStatus.NotExist, errorMessage, task.UserData);
                }
                else
                {
                    Log.Warning(errorMessage);
                }
                return;
            }
            // The duration is always 0 here, where Game Framework passes the time the load took.
            task.Callbacks.LoadAssetSuccessCallback(task.AssetName, asset, 0f, task.UserData);
        }
    }
}
