// Stand-in for UnityEngine.EventSystems (Unity engine, not available here): selection and pointer events sent by the host (Click, Drag).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_Systems = new List<EventSystem>();
        private static GameObject m_Selected;

        /// <summary>
        /// Unlike Unity, where EventSystem.current is null when no event system is enabled, this
        /// getter creates and keeps an "EventSystem" object on demand.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                m_Systems.RemoveAll(system => system == null);
                if (m_Systems.Count == 0)
                {
                    GameObject gameObject = new GameObject("EventSystem");
                    DontDestroyOnLoad(gameObject);
                    gameObject.AddComponent<EventSystem>();
                }
                return m_Systems[0];
            }
        }

        public GameObject currentSelectedGameObject => m_Selected;

        /// <summary>
        /// Unity sends ISelectHandler and IDeselectHandler events here. This stub only calls
        /// InputField.OnDeselected on the previously selected object and notifies the new one of
        /// nothing.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject previous = m_Selected;
            m_Selected = selected;
            if (previous != null && previous != selected)
            {
                previous.GetComponent<InputField>()?.OnDeselected();
            }
        }

        internal static bool IsSelected(GameObject gameObject) => m_Selected != null && m_Selected == gameObject;

        internal override void OnEngineEnable() => m_Systems.Add(this);

        internal override void OnEngineDisable() => m_Systems.Remove(this);

        internal static void Clear()
        {
            m_Systems.Clear();
            m_Selected = null;
        }

        /// <summary>
        /// Unlike Unity's input module, no raycast is done. The events go straight to the target's
        /// nearest active handler, with no pointer enter or exit events.
        /// </summary>
        public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target != null && target.activeInHierarchy)
            {
                PointerEventData eventData = new PointerEventData(current) { button = button, position = target.transform.position };
                Send<IPointerDownHandler>(target, handler => handler.OnPointerDown(eventData));
                InputField input = target.GetComponentInParent<InputField>();
                current.SetSelectedGameObject(input != null && input.IsInteractable() ? input.gameObject : null);
                Send<IPointerUpHandler>(target, handler => handler.OnPointerUp(eventData));
                Send<IPointerClickHandler>(target, handler => handler.OnPointerClick(eventData));
            }
        }

        public static void Drag(GameObject target, Vector2 delta)
        {
            GameObject handlerObject = target != null && target.activeInHierarchy ? FindHandler<IDragHandler>(target) ?? target : null;
            if (handlerObject != null)
            {
                Vector2 start = handlerObject.transform.position;
                PointerEventData eventData = new PointerEventData(current) { button = PointerEventData.InputButton.Left, position = start };
                Send<IBeginDragHandler>(handlerObject, handler => handler.OnBeginDrag(eventData));
                eventData.position = start + delta;
                Send<IDragHandler>(handlerObject, handler => handler.OnDrag(eventData));
                Send<IEndDragHandler>(handlerObject, handler => handler.OnEndDrag(eventData));
            }
        }

        private static bool IsHandler<T>(Component component) => component is T && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled);

        private static GameObject FindHandler<T>(GameObject target)
        {
            Transform current = target.transform;
            while (current != null && !current.gameObject.m_Components.Exists(IsHandler<T>))
            {
                current = current.parent;
            }
            return current?.gameObject;
        }

        private static void Send<T>(GameObject target, Action<T> send)
        {
            GameObject handlerObject = FindHandler<T>(target);
            foreach (Component component in handlerObject?.m_Components.FindAll(IsHandler<T>) ?? new List<Component>())
            {
                try
                {
                    send((T)(object)component);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
