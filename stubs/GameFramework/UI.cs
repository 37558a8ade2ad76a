// A replacement of the Game Framework: UI groups, forms and their logic.
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.UI
{
    public interface IUIForm
    {
    }

    public interface IUIGroup
    {
        bool HasUIForm(string uiFormAssetName);
        /// <summary>The open form of that asset in this group, or null.</summary>
        IUIForm GetUIForm(string uiFormAssetName);
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework;
    using GameFramework.Resource;
    using GameFramework.UI;

    /// <summary>The form's logic: a component on the root of the form's view.</summary>
    public abstract class UIFormLogic : MonoBehaviour
    {
        private bool m_Visible;

        public UIForm UIForm { get; private set; }

        /// <summary>Shows or hides the form's object; set only while the form is open.</summary>
        public bool Visible
        {
            set
            {
                if (m_Visible == value)
                {
                    return;
                }
                m_Visible = value;
                gameObject.SetActive(value);
            }
        }

        /// <summary>Once per instance of the view.</summary>
        protected virtual void OnInit(object userData) { }

        /// <summary>On every open, also of a reused instance.</summary>
        protected virtual void OnOpen(object userData)
        {
            Visible = true;
        }

        protected virtual void OnClose(object userData)
        {
            Visible = false;
        }

        /// <summary>A form above with PauseCoveredUIForm pauses this one: it is hidden and gets no OnUpdate.</summary>
        protected virtual void OnPause()
        {
            Visible = false;
        }

        protected virtual void OnResume()
        {
            Visible = true;
        }

        /// <summary>This form became the top of its group again.</summary>
        protected virtual void OnReveal() { }

        protected virtual void OnUpdate(float elapseSeconds, float realElapseSeconds) { }

        internal void InternalInit(UIForm uiForm, object userData)
        {
            UIForm = uiForm;
            OnInit(userData);
        }

        internal void InternalOpen(object userData) => OnOpen(userData);
        internal void InternalClose(object userData) => OnClose(userData);
        internal void InternalPause() => OnPause();
        internal void InternalResume() => OnResume();
        internal void InternalReveal() => OnReveal();
        internal void InternalUpdate(float elapseSeconds, float realElapseSeconds) => OnUpdate(elapseSeconds, realElapseSeconds);
    }

    /// <summary>The framework's side of an open form, on the root of the form's view next to its logic.</summary>
    public sealed class UIForm : MonoBehaviour, IUIForm
    {
        public int SerialId { get; private set; }
        public string UIFormAssetName { get; private set; }
        public IUIGroup UIGroup { get; private set; }
        public bool PauseCoveredUIForm { get; private set; }
        public UIFormLogic Logic { get; private set; }

        internal void OnInit(int serialId, string uiFormAssetName, IUIGroup uiGroup, bool pauseCoveredUIForm, bool isNewInstance, object userData)
        {
            SerialId = serialId;
            UIFormAssetName = uiFormAssetName;
            UIGroup = uiGroup;
            PauseCoveredUIForm = pauseCoveredUIForm;
            if (!isNewInstance)
            {
                return;
            }
            Logic = GetComponent<UIFormLogic>();
            if (Logic == null)
            {
                throw new GameFrameworkException(Utility.Text.Format("UI form '{0}' has no UIFormLogic on its root.", uiFormAssetName));
            }
            Logic.InternalInit(this, userData);
        }
    }

    internal sealed class UIGroup : IUIGroup
    {
        private sealed class UIFormInfo
        {
            public UIForm UIForm;
            public bool Paused = true;
            public bool Covered = true;
            public bool Removed;
        }

        // The first form is the top of the group.
        private readonly List<UIFormInfo> m_Infos = new List<UIFormInfo>();

        public UIGroup(string name, Transform helper)
        {
            Name = name;
            Helper = helper;
        }

        public string Name { get; }
        public Transform Helper { get; }

        public bool HasUIForm(string uiFormAssetName) => GetUIForm(uiFormAssetName) != null;

        public IUIForm GetUIForm(string uiFormAssetName)
        {
            UIFormInfo info = m_Infos.Find(i => i.UIForm.UIFormAssetName == uiFormAssetName);
            return info?.UIForm;
        }

        public UIForm GetUIForm(int serialId)
        {
            UIFormInfo info = m_Infos.Find(i => i.UIForm.SerialId == serialId);
            return info?.UIForm;
        }

        public void AddUIForm(UIForm uiForm)
        {
            m_Infos.Insert(0, new UIFormInfo { UIForm = uiForm });
        }

        /// <summary>Pauses the form (when it isn't yet), then takes it out of the group.</summary>
        public void RemoveUIForm(UIForm uiForm)
        {
            UIFormInfo info = m_Infos.Find(i => i.UIForm == uiForm);
            if (info == null)
            {
                throw new GameFrameworkException(Utility.Text.Format("UI form '{0}' is not in group '{1}'.", uiForm.SerialId, Name));
            }
            if (!info.Paused)
            {
                info.Paused = true;
                uiForm.Logic.InternalPause();
            }
            m_Infos.Remove(info);
            info.Removed = true;
        }

        /// <summary>
        /// From the top down: the top form is revealed and the others covered; below a form with PauseCoveredUIForm
        /// every form is paused, the others resumed.
        /// </summary>
        public void Refresh()
        {
            bool pause = false;
            bool cover = false;
            foreach (UIFormInfo info in m_Infos.ToArray())
            {
                if (info.Removed)
                {
                    continue;
                }
                UIFormLogic logic = info.UIForm.Logic;
                if (pause)
                {
                    if (!info.Paused)
                    {
                        info.Paused = true;
                        logic.InternalPause();
                        if (info.Removed) return;
                    }
                }
                else
                {
                    if (info.Paused)
                    {
                        info.Paused = false;
                        logic.InternalResume();
                        if (info.Removed) return;
                    }
                    if (info.UIForm.PauseCoveredUIForm)
                    {
                        pause = true;
                    }
                }
                if (cover)
                {
                    info.Covered = true;
                }
                else
                {
                    if (info.Covered)
                    {
                        info.Covered = false;
                        logic.InternalReveal();
                        if (info.Removed) return;
                    }
                    cover = true;
                }
            }
        }

        /// <summary>Updates the forms from the top down to the first paused one.</summary>
        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            foreach (UIFormInfo info in m_Infos.ToArray())
            {
                if (info.Removed)
                {
                    continue;
                }
                if (info.Paused)
                {
                    break;
                }
                info.UIForm.Logic.InternalUpdate(elapseSeconds, realElapseSeconds);
            }
        }
    }

    /// <summary>
    /// Opens forms in groups. A form's view is loaded through the resource component (on a later frame), instantiated
    /// under its group's object and named after the view; its root carries the form's UIFormLogic. A closed instance is
    /// kept and reused, synchronously, by the next open of the same asset.
    /// </summary>
    public sealed class UIComponent : GameFrameworkComponent
    {
        private sealed class OpenInfo
        {
            public int SerialId;
            public UIGroup Group;
            public bool PauseCoveredUIForm;
            public object UserData;
        }

        /// <summary>Where the group objects go; when not set, "UI Form Instances" under this object.</summary>
        public Transform InstanceRoot;

        private readonly List<UIGroup> m_Groups = new List<UIGroup>();
        private readonly Queue<UIForm> m_Recycle = new Queue<UIForm>();
        private InstancePool m_InstancePool;
        private int m_Serial;

        protected override void Awake()
        {
            base.Awake();
            m_InstancePool = new InstancePool("UI Instance Pool", this);
        }

        public bool AddUIGroup(string uiGroupName, int depth)
        {
            if (FindGroup(uiGroupName) != null)
            {
                return false;
            }
            if (InstanceRoot == null)
            {
                InstanceRoot = new GameObject("UI Form Instances").transform;
                InstanceRoot.SetParent(transform);
            }
            Transform helper = new GameObject("UI Group - " + uiGroupName).transform;
            helper.SetParent(InstanceRoot);
            m_Groups.Add(new UIGroup(uiGroupName, helper));
            return true;
        }

        /// <summary>The group of that name, or null.</summary>
        public IUIGroup GetUIGroup(string uiGroupName) => FindGroup(uiGroupName);

        /// <summary>Returns the form's serial id; the form opens now when a closed instance is kept, else on a later frame.</summary>
        public int OpenUIForm(string uiFormAssetName, string uiGroupName, int priority, bool pauseCoveredUIForm, object userData)
        {
            if (string.IsNullOrEmpty(uiFormAssetName))
            {
                throw new GameFrameworkException("UI form asset name is invalid.");
            }
            UIGroup group = FindGroup(uiGroupName);
            if (group == null)
            {
                throw new GameFrameworkException(Utility.Text.Format("UI group '{0}' does not exist.", uiGroupName));
            }

            int serialId = ++m_Serial;
            GameObject instance = m_InstancePool.Spawn(uiFormAssetName);
            if (instance != null)
            {
                InternalOpenUIForm(serialId, uiFormAssetName, group, instance, pauseCoveredUIForm, false, userData);
                return serialId;
            }

            GameEntry.GetComponent<ResourceComponent>().LoadAsset(uiFormAssetName, typeof(GameObject), priority,
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure),
                new OpenInfo { SerialId = serialId, Group = group, PauseCoveredUIForm = pauseCoveredUIForm, UserData = userData });
            return serialId;
        }

        public bool HasUIForm(string uiFormAssetName) => GetUIForm(uiFormAssetName) != null;

        /// <summary>The open form with that serial id, or null.</summary>
        public UIForm GetUIForm(int serialId)
        {
            foreach (UIGroup group in m_Groups)
            {
                UIForm uiForm = group.GetUIForm(serialId);
                if (uiForm != null)
                {
                    return uiForm;
                }
            }
            return null;
        }

        /// <summary>The first open form of that asset, or null.</summary>
        public UIForm GetUIForm(string uiFormAssetName)
        {
            foreach (UIGroup group in m_Groups)
            {
                IUIForm uiForm = group.GetUIForm(uiFormAssetName);
                if (uiForm != null)
                {
                    return (UIForm)uiForm;
                }
            }
            return null;
        }

        /// <summary>OnPause (when not yet), OnClose, then the group refreshes (the form below is revealed).</summary>
        public void CloseUIForm(UIForm uiForm, object userData = null)
        {
            if (uiForm == null)
            {
                throw new GameFrameworkException("UI form is invalid.");
            }
            UIGroup group = (UIGroup)uiForm.UIGroup;
            group.RemoveUIForm(uiForm);
            uiForm.Logic.InternalClose(userData);
            group.Refresh();
            m_Recycle.Enqueue(uiForm);
        }

        private void InternalOpenUIForm(int serialId, string uiFormAssetName, UIGroup group, GameObject instance, bool pauseCoveredUIForm, bool isNewInstance, object userData)
        {
            UIForm uiForm = instance.GetOrAddComponent<UIForm>();
            uiForm.OnInit(serialId, uiFormAssetName, group, pauseCoveredUIForm, isNewInstance, userData);
            group.AddUIForm(uiForm);
            uiForm.Logic.InternalOpen(userData);
            group.Refresh();

            OpenUIFormSuccessEventArgs e = ReferencePool.Acquire<OpenUIFormSuccessEventArgs>();
            e.UserData = userData;
            GameEntry.Fire(this, e);
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            OpenInfo info = (OpenInfo)userData;
            GameObject template = (GameObject)asset;
            GameObject instance = UnityEngine.Object.Instantiate(template, info.Group.Helper);
            instance.name = template.name;
            InternalOpenUIForm(info.SerialId, assetName, info.Group, instance, info.PauseCoveredUIForm, true, info.UserData);
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            Log.Error("Open UI form failure, asset name '{0}', error message '{1}'.", assetName, errorMessage);
        }

        private UIGroup FindGroup(string uiGroupName)
        {
            return string.IsNullOrEmpty(uiGroupName) ? null : m_Groups.Find(g => g.Name == uiGroupName);
        }

        private void Update()
        {
            while (m_Recycle.Count > 0)
            {
                UIForm uiForm = m_Recycle.Dequeue();
                if (uiForm != null)
                {
                    m_InstancePool.Unspawn(uiForm.UIFormAssetName, uiForm.gameObject);
                }
            }
            foreach (UIGroup group in m_Groups.ToArray())
            {
                group.Update(Time.deltaTime, Time.unscaledDeltaTime);
            }
        }
    }
}
