// Stand-in for Unity's event-system types (UnityEngine.EventSystems): the pointer handler interfaces,
// PointerEventData and UIBehaviour; written for this project, not Unity's code.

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

    /// <summary>Base of the UI components (Graphic, Slider, Toggle, InputField...).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        /// <summary>The object receiving the drag events.</summary>
        public GameObject pointerDrag { get; set; }
        public bool dragging { get; set; }
    }
}
