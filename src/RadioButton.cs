using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TDFramework
{
    /// <summary>
    /// On/off switch flipped by a tap. Every assignment of isTrue raises onValueChanged, so the
    /// view follows a value set from code too.
    /// </summary>
    public class RadioButton : MonoBehaviour, IPointerClickHandler
    {
        public Action<bool> onValueChanged;

        private bool _isTrue;

        public bool isTrue
        {
            get { return _isTrue; }
            set
            {
                _isTrue = value;
                onValueChanged?.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            isTrue = !_isTrue;
        }
    }
}
