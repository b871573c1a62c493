// Stand-in for the Unity engine: host-side UI pointer helpers for tests (click, hover enter, drop).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Clicks the object: the nearest object at or above it with an enabled
        /// IPointerClickHandler gets OnPointerClick (a Button then invokes onClick when active and
        /// interactable). Returns false when nothing handled it.</summary>
        public static bool Click(GameObject target)
        {
            var eventData = new PointerEventData(EventSystem.current);
            return SendUpHierarchy<IPointerClickHandler>(target, handler => handler.OnPointerClick(eventData));
        }

        /// <summary>Moves the pointer onto the object: it and each of its parents get OnPointerEnter.</summary>
        public static void PointerEnter(GameObject target)
        {
            var eventData = new PointerEventData(EventSystem.current);
            for (Transform current = target != null ? target.transform : null; current != null; current = current.parent)
            {
                Send<IPointerEnterHandler>(current.gameObject, handler => handler.OnPointerEnter(eventData));
            }
        }

        /// <summary>Drops the dragged object on the target: the nearest object at or above the target
        /// with an enabled IDropHandler gets OnDrop, with pointerDrag set to the dragged object.</summary>
        public static bool Drop(GameObject target, GameObject dragged)
        {
            var eventData = new PointerEventData(EventSystem.current) { pointerDrag = dragged };
            return SendUpHierarchy<IDropHandler>(target, handler => handler.OnDrop(eventData));
        }

        private static bool SendUpHierarchy<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform current = target != null ? target.transform : null; current != null; current = current.parent)
            {
                if (Send(current.gameObject, call))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Calls every enabled T on the object (only when the object is active in the hierarchy).</summary>
        private static bool Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }

            var handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }

            foreach (T handler in handlers)
            {
                call(handler);
            }
            return handlers.Count > 0;
        }
    }
}
