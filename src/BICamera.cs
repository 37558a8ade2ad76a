/*
 * Fits an orthographic camera to the device screen once at wake-up, and holds a drag routine that
 * moves the camera. Awake reads the screen size, then SetCameraSize compares its aspect ratio with
 * the design size from Constant.Size and enlarges the view only on narrower screens.
 */
using UnityEngine;

namespace BurgerIdle
{
    public class BICamera : MonoBehaviour
    {
        float device_width;     // 设备屏幕宽度
        float device_height;    // 设备屏幕高度
        float standard_width = Constant.Size.DesignWidth;  // 标准屏幕宽度,不要随便更改
        float standard_height = Constant.Size.DesignHeight; // 标准屏幕高度,不要随便更改

        Vector3 hit_position = Vector3.zero;
        Vector3 current_position = Vector3.zero;
        Vector3 camera_position = Vector3.zero;

        void Awake()
        {
            device_width = UnityEngine.Screen.width;
            device_height = UnityEngine.Screen.height;

            SetCameraSize();
        }

        /// <summary>
        /// 设置摄像机视野大小.
        /// 相机根据可视区域宽度变化 视野不变
        /// </summary>
        void SetCameraSize()
        {
            // 根据宽比缩放相应的摄像机的视野范围
            float standard_ratio = standard_width / standard_height;
            float device_ratio = device_width / device_height;
            // Wider screens keep the design height unchanged. Example: design ratio 0.5 and device
            // ratio 0.4 give a size of 1.25, so the orthographic half-height grows by a quarter
            // and the visible world width matches the design width.
            if (device_ratio < standard_ratio)
            {
                float size = standard_ratio / device_ratio;
                GetComponent<Camera>().orthographicSize *= size;
            }
        }

        // Use this for initialization
        private void Start()
        {

        }

        // Update is called once per frame
        private void Update()
        {

        }

        /// <summary>
        /// 处理滑动事件.
        /// 鼠标控制摄像机移动
        /// </summary>
        private void LeftMouseDrag()
        {
            current_position.z = hit_position.z = camera_position.y;
            Vector3 distance_position = Camera.main.ScreenToWorldPoint(current_position) - Camera.main.ScreenToWorldPoint(hit_position);
            distance_position.x = 0;
            Vector3 final_position = camera_position + distance_position;
            transform.position = final_position;
        }
    }
}
