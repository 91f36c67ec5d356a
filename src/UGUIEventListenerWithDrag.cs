using UnityEngine;
using UnityEngine.EventSystems;

namespace UGUIEventListenerWithDragSpace
{
    /// <summary>
    /// Press, release and drag callbacks that also pass the event and the index the object was
    /// registered with (e.g. its grid slot).
    /// </summary>
    public class UGUIEventListenerWithDrag : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public delegate void IndexDelegate(GameObject go, PointerEventData eventData, int index);
        public delegate void DragDelegate(GameObject go, PointerEventData eventData);

        public IndexDelegate onDownWithIndex;
        public IndexDelegate onUpWithIndex;
        public DragDelegate onDrag;

        private int _index;

        /// <summary>
        /// The listener on the object, added on first use; an index of 0 or more is stored,
        /// a negative one (the default) keeps the stored index.
        /// </summary>
        public static UGUIEventListenerWithDrag Get(GameObject go, int index = -1)
        {
            var listener = go.GetComponent<UGUIEventListenerWithDrag>();
            if (listener == null)
            {
                listener = go.AddComponent<UGUIEventListenerWithDrag>();
            }
            if (index >= 0)
            {
                listener._index = index;
            }
            return listener;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onDownWithIndex?.Invoke(gameObject, eventData, _index);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onUpWithIndex?.Invoke(gameObject, eventData, _index);
        }

        public void OnDrag(PointerEventData eventData)
        {
            onDrag?.Invoke(gameObject, eventData);
        }
    }
}
