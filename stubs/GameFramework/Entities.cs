// A replacement of the Game Framework: entity groups, entities and their logic.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.Entity
{
    internal enum EntityStatus
    {
        WillShow,
        Showed,
        WillHide,
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework;
    using GameFramework.Entity;
    using GameFramework.Resource;

    /// <summary>The entity's logic: a component on the root of the entity's view.</summary>
    public abstract class EntityLogic : MonoBehaviour
    {
        private bool m_Available;
        private bool m_Visible;
        private Transform m_OriginalTransform;

        public Entity Entity { get; private set; }

        /// <summary>True while the entity is shown.</summary>
        public bool Available => m_Available;

        /// <summary>Shows or hides the entity's object; set only while the entity is shown.</summary>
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

        public Transform CachedTransform { get; private set; }

        internal bool Inited { get; private set; }

        /// <summary>Once per logic component; OnShow and OnHide repeat on every reuse of the instance.</summary>
        protected virtual void OnInit(object userData) { }

        protected virtual void OnShow(object userData)
        {
            m_Available = true;
            Visible = true;
        }

        protected virtual void OnHide(object userData)
        {
            Visible = false;
            m_Available = false;
        }

        /// <summary>On the parent, when a child is attached to it.</summary>
        protected virtual void OnAttached(EntityLogic childEntity, Transform parentTransform, object userData) { }

        /// <summary>On the child, after the parent's OnAttached: moves it under the parent's transform.</summary>
        protected virtual void OnAttachTo(EntityLogic parentEntity, Transform parentTransform, object userData)
        {
            CachedTransform.SetParent(parentTransform);
        }

        protected virtual void OnUpdate(float elapseSeconds, float realElapseSeconds) { }

        internal void InternalInit(Entity entity, object userData)
        {
            Inited = true;
            Entity = entity;
            CachedTransform = transform;
            m_OriginalTransform = CachedTransform.parent;
            OnInit(userData);
        }

        internal void InternalShow(object userData) => OnShow(userData);
        internal void InternalHide(object userData) => OnHide(userData);
        internal void InternalAttached(EntityLogic child, Transform parentTransform, object userData) => OnAttached(child, parentTransform, userData);
        internal void InternalAttachTo(EntityLogic parent, Transform parentTransform, object userData) => OnAttachTo(parent, parentTransform, userData);
        /// <summary>On the child, when it is detached from its parent: moves it back under its group.</summary>
        internal void InternalDetachFrom() => CachedTransform.SetParent(m_OriginalTransform);
        internal void InternalUpdate(float elapseSeconds, float realElapseSeconds) => OnUpdate(elapseSeconds, realElapseSeconds);
    }

    /// <summary>The framework's side of a shown entity, on the root of the entity's view next to its logic.</summary>
    public sealed class Entity : MonoBehaviour
    {
        public int Id { get; private set; }
        public string EntityAssetName { get; private set; }
        public EntityLogic Logic { get; private set; }

        /// <summary>Uses the root's component of exactly the logic type, or adds one; inits it when it is new.</summary>
        internal void OnInit(int entityId, string entityAssetName, Type entityLogicType, object userData)
        {
            Id = entityId;
            EntityAssetName = entityAssetName;
            Logic = null;
            foreach (EntityLogic logic in GetComponents<EntityLogic>())
            {
                if (logic.GetType() == entityLogicType)
                {
                    Logic = logic;
                    break;
                }
            }
            if (Logic == null)
            {
                Logic = (EntityLogic)gameObject.AddComponent(entityLogicType);
            }
            if (!Logic.Inited)
            {
                Logic.InternalInit(this, userData);
            }
        }

        internal void OnRecycle()
        {
            Id = 0;
        }
    }

    internal sealed class EntityGroup
    {
        public EntityGroup(string name, Transform helper, InstancePool pool)
        {
            Name = name;
            Helper = helper;
            Pool = pool;
        }

        public string Name { get; }
        public Transform Helper { get; }
        public InstancePool Pool { get; }
        public readonly List<Entity> Entities = new List<Entity>();
    }

    internal sealed class EntityInfo
    {
        public EntityInfo(Entity entity, EntityGroup group)
        {
            Entity = entity;
            Group = group;
        }

        public Entity Entity { get; }
        public EntityGroup Group { get; }
        public EntityStatus Status;
        public EntityInfo Parent;
        public readonly List<EntityInfo> Children = new List<EntityInfo>();
    }

    /// <summary>
    /// Shows entities in groups. A new entity's view is loaded through the resource component (on a later frame),
    /// instantiated under its group's object and named after the view; a hidden instance is kept and reused,
    /// synchronously and back under its group, by the next show of the same asset in the group. Shown entities are
    /// updated every frame.
    /// </summary>
    public sealed class EntityComponent : GameFrameworkComponent
    {
        private sealed class ShowInfo
        {
            public int Serial;
            public int EntityId;
            public EntityGroup Group;
            public Type LogicType;
            public object UserData;
        }

        /// <summary>Where the group objects go; when not set, "Entity Instances" under this object.</summary>
        public Transform InstanceRoot;

        private readonly List<EntityGroup> m_Groups = new List<EntityGroup>();
        private readonly Dictionary<int, EntityInfo> m_Infos = new Dictionary<int, EntityInfo>();
        private readonly Dictionary<int, int> m_Loading = new Dictionary<int, int>();
        private readonly HashSet<int> m_ReleaseOnLoad = new HashSet<int>();
        private readonly Queue<EntityInfo> m_Recycle = new Queue<EntityInfo>();
        private int m_Serial;

        public bool AddEntityGroup(string entityGroupName)
        {
            if (FindGroup(entityGroupName) != null)
            {
                return false;
            }
            if (InstanceRoot == null)
            {
                InstanceRoot = new GameObject("Entity Instances").transform;
                InstanceRoot.SetParent(transform);
            }
            Transform helper = new GameObject("Entity Group - " + entityGroupName).transform;
            helper.SetParent(InstanceRoot);
            m_Groups.Add(new EntityGroup(entityGroupName, helper, new InstancePool("Entity Instance Pool - " + entityGroupName, this)));
            return true;
        }

        /// <summary>
        /// Shows the entity now when a hidden instance of the asset is kept, else on a later frame: the logic component
        /// gets OnInit (once) and OnShow(userData).
        /// </summary>
        public void ShowEntity(int entityId, Type entityLogicType, string entityAssetName, string entityGroupName, int priority, object userData)
        {
            if (entityLogicType == null || !typeof(EntityLogic).IsAssignableFrom(entityLogicType))
            {
                throw new GameFrameworkException(Utility.Text.Format("Entity logic type '{0}' is invalid.", entityLogicType));
            }
            if (string.IsNullOrEmpty(entityAssetName))
            {
                throw new GameFrameworkException("Entity asset name is invalid.");
            }
            if (m_Infos.ContainsKey(entityId) || m_Loading.ContainsKey(entityId))
            {
                throw new GameFrameworkException(Utility.Text.Format("Entity id '{0}' is already shown or being loaded.", entityId));
            }
            EntityGroup group = FindGroup(entityGroupName);
            if (group == null)
            {
                throw new GameFrameworkException(Utility.Text.Format("Entity group '{0}' does not exist.", entityGroupName));
            }

            GameObject instance = group.Pool.Spawn(entityAssetName);
            if (instance != null)
            {
                InternalShowEntity(entityId, entityAssetName, group, instance, entityLogicType, userData);
                return;
            }

            int serial = ++m_Serial;
            m_Loading.Add(entityId, serial);
            GameEntry.GetComponent<ResourceComponent>().LoadAsset(entityAssetName, typeof(GameObject), priority,
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure),
                new ShowInfo { Serial = serial, EntityId = entityId, Group = group, LogicType = entityLogicType, UserData = userData });
        }

        /// <summary>The loaded entity with that id, or null.</summary>
        public Entity GetEntity(int entityId)
        {
            return m_Infos.TryGetValue(entityId, out EntityInfo info) ? info.Entity : null;
        }

        public Entity[] GetAllLoadedEntities()
        {
            List<Entity> entities = new List<Entity>();
            foreach (EntityInfo info in m_Infos.Values)
            {
                entities.Add(info.Entity);
            }
            return entities.ToArray();
        }

        public bool IsValidEntity(Entity entity)
        {
            return entity != null && m_Infos.TryGetValue(entity.Id, out EntityInfo info) && info.Entity == entity;
        }

        /// <summary>
        /// Hides the entity's children first, detaches it from its parent, then calls OnHide. A hide of an entity that
        /// is already hiding does nothing; an entity still loading is dropped when it arrives.
        /// </summary>
        public void HideEntity(int entityId, object userData = null)
        {
            if (m_Loading.TryGetValue(entityId, out int serial))
            {
                m_Loading.Remove(entityId);
                m_ReleaseOnLoad.Add(serial);
                return;
            }
            if (!m_Infos.TryGetValue(entityId, out EntityInfo info))
            {
                throw new GameFrameworkException(Utility.Text.Format("Can not find entity '{0}'.", entityId));
            }
            InternalHideEntity(info, userData);
        }

        /// <summary>Calls the parent's OnAttached, then the child's OnAttachTo (which moves it under the parent).</summary>
        public void AttachEntity(int childEntityId, int parentEntityId, object userData = null)
        {
            if (childEntityId == parentEntityId)
            {
                throw new GameFrameworkException(Utility.Text.Format("Can not attach entity '{0}' to itself.", childEntityId));
            }
            EntityInfo child = GetAttachableInfo(childEntityId);
            EntityInfo parent = GetAttachableInfo(parentEntityId);
            DetachEntity(childEntityId);
            child.Parent = parent;
            parent.Children.Add(child);
            Transform parentTransform = parent.Entity.Logic.CachedTransform;
            parent.Entity.Logic.InternalAttached(child.Entity.Logic, parentTransform, userData);
            child.Entity.Logic.InternalAttachTo(parent.Entity.Logic, parentTransform, userData);
        }

        private void DetachEntity(int childEntityId)
        {
            if (!m_Infos.TryGetValue(childEntityId, out EntityInfo child))
            {
                throw new GameFrameworkException(Utility.Text.Format("Can not find child entity '{0}'.", childEntityId));
            }
            EntityInfo parent = child.Parent;
            if (parent == null)
            {
                return;
            }
            parent.Children.Remove(child);
            child.Parent = null;
            child.Entity.Logic.InternalDetachFrom();
        }

        private EntityInfo GetAttachableInfo(int entityId)
        {
            if (!m_Infos.TryGetValue(entityId, out EntityInfo info))
            {
                throw new GameFrameworkException(Utility.Text.Format("Can not find entity '{0}'.", entityId));
            }
            if (info.Status >= EntityStatus.WillHide)
            {
                throw new GameFrameworkException(Utility.Text.Format("Can not attach entity '{0}' while it is {1}.", entityId, info.Status));
            }
            return info;
        }

        private void InternalShowEntity(int entityId, string entityAssetName, EntityGroup group, GameObject instance, Type entityLogicType, object userData)
        {
            // As the framework's entity helper does on every show: a reused instance comes back under its group.
            instance.transform.SetParent(group.Helper);
            Entity entity = instance.GetOrAddComponent<Entity>();
            EntityInfo info = new EntityInfo(entity, group);
            m_Infos.Add(entityId, info);
            entity.OnInit(entityId, entityAssetName, entityLogicType, userData);
            group.Entities.Add(entity);
            entity.Logic.InternalShow(userData);
            info.Status = EntityStatus.Showed;
        }

        private void InternalHideEntity(EntityInfo info, object userData)
        {
            while (info.Children.Count > 0)
            {
                HideEntity(info.Children[0].Entity.Id, userData);
            }
            if (info.Status >= EntityStatus.WillHide)
            {
                return;
            }
            Entity entity = info.Entity;
            DetachEntity(entity.Id);
            info.Status = EntityStatus.WillHide;
            entity.Logic.InternalHide(userData);
            info.Group.Entities.Remove(entity);
            m_Infos.Remove(entity.Id);
            m_Recycle.Enqueue(info);
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            ShowInfo info = (ShowInfo)userData;
            if (m_ReleaseOnLoad.Remove(info.Serial))
            {
                return;
            }
            m_Loading.Remove(info.EntityId);

            GameObject template = (GameObject)asset;
            GameObject instance = UnityEngine.Object.Instantiate(template, info.Group.Helper);
            instance.name = template.name;
            InternalShowEntity(info.EntityId, assetName, info.Group, instance, info.LogicType, info.UserData);
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            ShowInfo info = (ShowInfo)userData;
            if (m_ReleaseOnLoad.Remove(info.Serial))
            {
                return;
            }
            m_Loading.Remove(info.EntityId);
            Log.Error("Show entity failure, asset name '{0}', error message '{1}'.", assetName, errorMessage);
        }

        private EntityGroup FindGroup(string entityGroupName)
        {
            return string.IsNullOrEmpty(entityGroupName) ? null : m_Groups.Find(g => g.Name == entityGroupName);
        }

        private void Update()
        {
            while (m_Recycle.Count > 0)
            {
                EntityInfo info = m_Recycle.Dequeue();
                if (info.Entity != null)
                {
                    info.Entity.OnRecycle();
                    info.Group.Pool.Unspawn(info.Entity.EntityAssetName, info.Entity.gameObject);
                }
            }
            foreach (EntityGroup group in m_Groups.ToArray())
            {
                foreach (Entity entity in group.Entities.ToArray())
                {
                    if (m_Infos.TryGetValue(entity.Id, out EntityInfo info) && info.Entity == entity && info.Status == EntityStatus.Showed)
                    {
                        entity.Logic.InternalUpdate(Time.deltaTime, Time.unscaledDeltaTime);
                    }
                }
            }
        }
    }
}
