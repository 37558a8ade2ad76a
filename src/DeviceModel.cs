/*
 * Serializable record of one device: its name, model, and the quality level assigned to it. The
 * private fields are filled by Unity serialization, and the public properties only read them, so
 * code cannot change a record at run time.
 */
using UnityEngine;
namespace BurgerIdle
{
    /// <summary>
    /// 设备型号。
    /// </summary>
    [System.Serializable]
    public class DeviceModel 
    {
        [SerializeField] private string m_DeviceName;

        [SerializeField] private string m_ModelName;

        [SerializeField] private QualityLevelType m_QualityLevel;

        /// <summary>
        /// 获取设备名称。
        /// </summary>
        public string DeviceName
        {
            get { return m_DeviceName; }
        }

        /// <summary>
        /// 获取机型。
        /// </summary>
        public string ModelName
        {
            get { return m_ModelName; }
        }

        /// <summary>
        /// 获取质量等级。
        /// </summary>
        public QualityLevelType QualityLevel
        {
            get { return m_QualityLevel; }
        }
    }
}
