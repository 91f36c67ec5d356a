// Stand-in for Unity's event-system types (UnityEngine.EventSystems): the pointer handler interfaces,
// BaseEventData, PointerEventData, EventSystem and UIBehaviour; written for this project, not Unity's code.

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

    /// <summary>Base of the UI components (Graphic, Slider, Toggle, InputField...).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; private set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        /// <summary>The object the press went to (the one with the down/click handler, or the target).</summary>
        public GameObject pointerPress { get; set; }
        /// <summary>The object the press hit, before bubbling.</summary>
        public GameObject rawPointerPress { get; set; }
        /// <summary>The object receiving the drag events.</summary>
        public GameObject pointerDrag { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
    }

    /// <summary>The scene's event system; the host's pointer input goes through PointerInput instead.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }
}
