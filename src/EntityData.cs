/*
 * Base for all entity data. It holds the entity id and type id given at construction, plus a
 * position, rotation and scale that callers may set afterwards. Subclasses add their own fields
 * and pass both ids through the base constructor.
 */
using UnityEngine;
namespace BurgerIdle
{
    /// <summary>
    /// 实体数据。
    /// </summary>
    [System.Serializable]
    public abstract class EntityData 
    {
        [SerializeField] private int m_Id;

        [SerializeField] private int m_TypeId;

        /// <summary>
        /// Together with the rotation and scale defaults below, this gives an untransformed entity:
        /// origin, no rotation, unit scale. HamburgResourceDataBase overwrites Scale.
        /// </summary>
        [SerializeField] private Vector3 m_Position = Vector3.zero;

        [SerializeField] private Quaternion m_Rotation = Quaternion.identity;

        [SerializeField] private Vector3 m_Scale = Vector3.one;

        /// <summary>
        /// Id and TypeId have no setters, so they stay as given here for the object's lifetime.
        /// </summary>
        public EntityData(int entityId, int typeId)
        {
            m_Id = entityId;
            m_TypeId = typeId;
            UseNativePosition = false;
        }

        /// <summary>
        /// Starts false from the constructor, and callers set it after construction.
        /// </summary>
        public bool UseNativePosition { get; set; }
        
        /// <summary>
        /// 获取实体编号。
        /// </summary>
        public int Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// 获取实体类型编号。
        /// </summary>
        public int TypeId
        {
            get { return m_TypeId; }
        }

        /// <summary>
        /// 获取或设置实体位置。
        /// </summary>
        public Vector3 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        /// <summary>
        /// 获取或设置实体朝向。
        /// </summary>
        public Quaternion Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        /// <summary>
        /// 获取或设置实体缩放。
        /// </summary>
        public Vector3 Scale
        {
            get { return m_Scale; }
            set { m_Scale = value; }
        }
    }
}
