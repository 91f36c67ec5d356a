// Stand-in for Unity's UI controls (UnityEngine.UI): Slider, Toggle and InputField;
// written for this project, not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A value kept within 0..maxValue.</summary>
    public class Slider : UIBehaviour
    {
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value = 0f;

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public float value
        {
            get { return _value; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            _value = Mathf.Clamp(input, 0f, _maxValue);
        }
    }

    /// <summary>An on/off switch; a pointer click flips it.</summary>
    public class Toggle : UIBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn = true;

        [NonSerialized] private ToggleEvent _onValueChanged;

        /// <summary>Runtime listeners only; not copied by Instantiate.</summary>
        public ToggleEvent onValueChanged
        {
            get { return _onValueChanged ?? (_onValueChanged = new ToggleEvent()); }
        }

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            isOn = !isOn;
        }
    }

    /// <summary>A text entry; the host types into it by setting text and raising onEndEdit.</summary>
    public class InputField : UIBehaviour
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = string.Empty;

        [NonSerialized] private SubmitEvent _onEndEdit;

        /// <summary>Runtime listeners only; not copied by Instantiate.</summary>
        public SubmitEvent onEndEdit
        {
            get { return _onEndEdit ?? (_onEndEdit = new SubmitEvent()); }
        }

        public string text
        {
            get { return _text ?? string.Empty; }
            set { _text = value ?? string.Empty; }
        }
    }
}
