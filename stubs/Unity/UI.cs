// Stand-in for Unity's UGUI, EventSystems and Events: value holders; Button.onClick runs its listeners when clicked.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        // Calls set up in the view (the inspector's part): a method taking one string, or a bool when the argument is
        // "true" or "false", or none when the argument is null, on an object of the view.
        internal readonly List<(Object target, string method, string argument)> persistent = new List<(Object, string, string)>();
        internal readonly List<UnityAction> listeners = new List<UnityAction>();

        // Removes the listeners added by code; calls set up in the view stay, as in Unity.
        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (target, method, argument) in persistent)
            {
                copy.persistent.Add((map.TryGetValue(target, out var t) ? t : target, method, argument));
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (var (target, method, argument) in persistent.ToArray())
            {
                if (target == null) continue;
                if (argument == null) target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes)?.Invoke(target, null);
                else if (bool.TryParse(argument, out bool flag)) target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, new[] { typeof(bool) })?.Invoke(target, new object[] { flag });
                else target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, new[] { typeof(string) })?.Invoke(target, new object[] { argument });
            }
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    // Reports a UI object under the pointer only in the frame of a click on it (Player.Click).
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        /// <summary>
        /// Unity gives null until an enabled EventSystem component exists; this stub makes one with
        /// new on first read, outside any game object.
        /// </summary>
        public static EventSystem current => s_Current ??= new EventSystem();

        public bool IsPointerOverGameObject()
        {
            return Input.uiUnderPointer != null;
        }

        /// <summary>
        /// The position in eventData is ignored, unlike Unity, which raycasts at it.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (Input.uiUnderPointer != null) raycastResults.Add(new RaycastResult { gameObject = Input.uiUnderPointer });
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp(value, 0f, 1f); }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        [SerializeField] private float m_Value;

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition { get; set; }
    }
}
