/*
 * Turns the list of world positions in WayPathData into child transforms that keep the same order.
 * OnShow makes one named child GameObject per way point, stores them in m_Points and then fires
 * ChildEntityShownArgs; OnHide destroys them.
 */
using System.Collections.Generic;
using GameEntry = BurgerIdle.GameEntry;
using UnityGameFramework.Runtime;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;
using Log = UnityGameFramework.Runtime.Log;

namespace BurgerIdle
{
    public class WayPath : Entity
    {
        /// <summary>
        /// Replaced by the userData passed to OnShow.
        /// </summary>
        [SerializeField] protected WayPathData m_WayPathData;
        protected List<Transform> m_Points;
        public Transform[] Points
        {
            get
            {
                // Each call returns a new array copy in way point order, so callers cannot change
                // the stored list.
                return m_Points.ToArray();
            }
        }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);
            // The list is made before the null check, so after a show without data, Points and
            // OnHide still work with zero points.
            m_Points = new List<Transform>();
            if (userData == null)
            {
                Log.Debug("Invalid WayPathData");
                return;
            }

            m_WayPathData = userData as WayPathData;
            for (int i = 0; i < m_WayPathData.WayPoints.Length; i++)
            {
                Vector3 wayPoint = m_WayPathData.WayPoints[i];
                GameObject pObj = new GameObject("Point" + i);
                // Every GameObject already has a Transform, so this returns the existing one.
                Transform pTransform = pObj.GetOrAddComponent<Transform>();
                pTransform.parent = transform;
                pTransform.position = wayPoint;
                m_Points.Add(pTransform);
            }
            // Fired only after all points exist, so listeners that read Points see the full set.
            ChildEntityShownArgs args = ReferencePool.Acquire<ChildEntityShownArgs>();
            GameEntry.Event.Fire(this, args);
        }

        protected override void OnHide(object userData)
        {
            base.OnHide(userData);
            // The point GameObjects go with the list, so the next show builds a fresh set.
            foreach (Transform point in m_Points)
            {
                Destroy(point.gameObject);
            }
            m_Points.Clear();
        }
    }
}
