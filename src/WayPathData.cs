/*
 * Entity data holding an ordered list of path points, built up after construction through the add
 * and remove methods.
 */
using System.Collections.Generic;
using UnityEngine;
namespace BurgerIdle
{
    /// <summary>
    /// 实体数据。
    /// </summary>
    [System.Serializable]
    public class WayPathData : EntityData
    {
        private List<Vector3> m_WayPoints;

        public WayPathData(int entityId, int typeId) : base(entityId, typeId)
        {
            m_WayPoints = new List<Vector3>();
        }

        public Vector3[] WayPoints
        {
            // ToArray copies the list, so each read allocates a new array, and edits to that array
            // do not reach the stored points.
            get { return m_WayPoints.ToArray(); }
        }

        public void AddWayPoints(IEnumerable<Vector3> points)
        {
            // Adds every point in order, duplicates included, unlike AddWayPoint.
            m_WayPoints.AddRange(points);
        }

        public void AddWayPoint(Vector3 point)
        {
            // A point already in the list is skipped, so single additions never duplicate an
            // existing point.
            if (!m_WayPoints.Contains(point))
            {
                m_WayPoints.Add(point);
            }
        }

        public void RemoveWayPoint(int index)
        {
            // Indexes at or past the end are ignored instead of throwing.
            if (m_WayPoints.Count > index)
            {
                m_WayPoints.RemoveAt(index);
            }
        }

        public void RemoveWayPoint(Vector3 point)
        {
            if (m_WayPoints.Contains(point))
            {
                // Removes only the first matching point.
                m_WayPoints.Remove(point);
            }
        }
    }
}
