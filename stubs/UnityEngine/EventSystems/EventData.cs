// Stand-in for UnityEngine.EventSystems' BaseEventData, PointerEventData and RaycastResult (Unity is not available
// here): what a pointer or a selection event carries to its handlers.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        public bool isValid => gameObject != null;
    }

    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        public bool used { get; private set; }
        public BaseInputModule currentInputModule => _eventSystem == null ? null : _eventSystem.currentInputModule;

        public GameObject selectedObject
        {
            get => _eventSystem == null ? null : _eventSystem.currentSelectedGameObject;
            set => _eventSystem?.SetSelectedGameObject(value, this);
        }

        public void Use() => used = true;

        public void Reset() => used = false;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }
}
