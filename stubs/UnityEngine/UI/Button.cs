// Stand-in for Unity's Button (UnityEngine.UI); written for this project, not Unity's code.
// A click calls the method that the prefab layout lists on it ("click"), as the editor's On Click list does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : UIBehaviour, IPointerClickHandler
    {
        [SerializeField] internal Component _target;
        [SerializeField] internal string _method;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_target != null)
            {
                _target.GetType().GetMethod(_method, System.Type.EmptyTypes).Invoke(_target, null);
            }
        }
    }
}
