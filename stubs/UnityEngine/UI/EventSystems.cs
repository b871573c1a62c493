// Stand-in for the Unity engine: UI event system (UIBehaviour, EventSystem, input modules, event data, handler interfaces).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components, with the overridable messages Unity's UI classes use.</summary>
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public partial class BaseEventData
    {
        /// <summary>
        /// The event system is ignored in this stub. Unity's event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>The object being dragged (set for drops).</summary>
        public GameObject pointerDrag { get; set; }
    }

    /// <summary>Keeps the selected object. The first enabled EventSystem is current unless another is
    /// assigned to current.</summary>
    public partial class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(system => system == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                int index = systems.IndexOf(value);
                if (index > 0)
                {
                    systems.RemoveAt(index);
                    systems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // The object is only stored here. Unity also sends deselect and select events to the
            // old and new objects.
            currentSelectedGameObject = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this))
            {
                systems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }
    }

    public abstract partial class BaseInputModule : UIBehaviour
    {
    }

    public partial class StandaloneInputModule : BaseInputModule
    {
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>Placeholder for the action asset an input module reads; holds no actions.</summary>
    public partial class InputActionAsset
    {
    }
}

namespace UnityEngine.InputSystem.UI
{
    public partial class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        public InputActionAsset actionsAsset { get; set; }

        public void AssignDefaultActions()
        {
            // This stub's asset holds no actions. Unity's version fills it with the default UI
            // actions.
            actionsAsset = new InputActionAsset();
        }
    }
}
