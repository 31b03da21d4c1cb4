// Stand-in for UnityEngine.EventSystems' EventSystem, BaseInput, BaseInputModule, PointerInputModule and
// StandaloneInputModule (Unity is not available here): the selection and what is under each pointer. There is no
// UI raycast: the device says what is under the pointer (EventSystem.SetPointerOver) and sends the events itself.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();
        private GameObject _selected;

        /// <summary>The first enabled event system (setting one puts it first).</summary>
        public static EventSystem current
        {
            get
            {
                Systems.RemoveAll(s => s == null);
                return Systems.Count > 0 ? Systems[0] : null;
            }
            set
            {
                if (Systems.Remove(value))
                {
                    Systems.Insert(0, value);
                }
            }
        }

        public bool alreadySelecting { get; private set; }

        public BaseInputModule currentInputModule => GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);

        protected virtual void OnEnable() => Systems.Add(this);

        protected virtual void OnDisable() => Systems.Remove(this);

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(PointerInputModule.kMouseLeftId);

        public bool IsPointerOverGameObject(int pointerId) => currentInputModule != null && currentInputModule.IsPointerOverGameObject(pointerId);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Moves the selection, sending OnDeselect to the old object's handlers and OnSelect to the new one's.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call returns silently here. Unity logs an error when a selection is made
            // while another one is still in progress.
            if (alreadySelecting || selected == _selected)
            {
                return;
            }
            alreadySelecting = true;
            try
            {
                if (_selected != null)
                {
                    // Every component with the handler gets the call, including disabled ones.
                    // Unity's event dispatch skips behaviours that are not active and enabled.
                    foreach (IDeselectHandler handler in _selected.GetComponents<IDeselectHandler>())
                    {
                        handler.OnDeselect(pointer);
                    }
                }
                _selected = selected;
                if (_selected != null)
                {
                    foreach (ISelectHandler handler in _selected.GetComponents<ISelectHandler>())
                    {
                        handler.OnSelect(pointer);
                    }
                }
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        /// <summary>Stand-in for the UI raycast: the device names the object under the mouse pointer (null for none).</summary>
        public void SetPointerOver(GameObject target)
        {
            if (currentInputModule is PointerInputModule module)
            {
                module.SetPointerOver(PointerInputModule.kMouseLeftId, target);
            }
        }
    }

    /// <summary>The input a module reads: by default the device's Input.</summary>
    public class BaseInput : MonoBehaviour
    {
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual int touchCount => Input.touchCount;

        public virtual Touch GetTouch(int index) => Input.GetTouch(index);
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        private BaseInput _input;

        public BaseInput input
        {
            get
            {
                if (_input == null)
                {
                    _input = GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
                }
                return _input;
            }
        }

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public virtual bool IsPointerOverGameObject(int pointerId) => false;
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        private readonly Dictionary<int, PointerEventData> _pointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!_pointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                _pointerData[id] = data;
                return true;
            }
            return false;
        }

        protected PointerEventData GetLastPointerEventData(int id)
        {
            GetPointerData(id, out PointerEventData data, false);
            return data;
        }

        internal void SetPointerOver(int id, GameObject target)
        {
            GetPointerData(id, out PointerEventData data, true);
            data.position = input.mousePosition;
            data.pointerEnter = target;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = data.position };
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData data = GetLastPointerEventData(pointerId);
            return data != null && data.pointerEnter != null;
        }

        /// <summary>The pointer data of a touch; the object under it is the one under the mouse pointer (one pointer device).</summary>
        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            bool created = GetPointerData(input.fingerId, out PointerEventData data, true);
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            data.delta = created ? Vector2.zero : input.position - data.position;
            data.position = input.position;
            data.button = PointerEventData.InputButton.Left;
            if (pressed)
            {
                data.pressPosition = input.position;
            }
            GameObject over = GetLastPointerEventData(kMouseLeftId)?.pointerEnter;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = over, screenPosition = input.position };
            data.pointerEnter = over;
            return data;
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        protected GameObject GetCurrentFocusedGameObject() => GetLastPointerEventData(kMouseLeftId)?.pointerEnter;
    }
}
