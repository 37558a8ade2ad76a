/*
 * Reports each mouse click on this object's collider as a pooled ClickFlag AchievementSystemEvent,
 * which AchievementInstance counts toward the five-click flag achievement.
 */
using GameFramework;
using UnityEngine;

/// <summary>
/// 点击交互脚本
///
/// 挂载对象：Flag
/// </summary>
public class ClickDetector : MonoBehaviour
{
    #region Unity生命周期方法

    private void Start()
    {

    }

    private void Update()
    {

    }

    #endregion

    private void OnMouseDown()
    {
        //发送旗子点击事件
        var clickEvent = ReferencePool.Acquire<BurgerIdle.AchievementSystemEvent>();
        clickEvent.Type = BurgerIdle.AchievementEventType.ClickFlag;
        BurgerIdle.GameEntry.Event.Fire(this, clickEvent);
    }
}
