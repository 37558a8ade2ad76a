using UnityEngine;

namespace BurgerIdle
{
    /// <summary>
    /// Sets one axis of a local position and keeps the other two.
    /// </summary>
    public static class TransformExtension
    {
        public static void SetLocalPositionX(this Transform transform, float x)
        {
            Vector3 position = transform.localPosition;
            position.x = x;
            transform.localPosition = position;
        }

        public static void SetLocalPositionY(this Transform transform, float y)
        {
            Vector3 position = transform.localPosition;
            position.y = y;
            transform.localPosition = position;
        }
    }
}
