// Stand-in for Unity's UI controls (UnityEngine.UI): Slider, Toggle and InputField;
// written for this project, not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A value kept within minValue..maxValue; onValueChanged fires when it changes.</summary>
    public class Slider : UIBehaviour
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue = 0f;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers = false;
        [SerializeField] private float _value = 0f;

        [NonSerialized] private SliderEvent _onValueChanged;

        /// <summary>Runtime listeners only; not copied by Instantiate.</summary>
        public SliderEvent onValueChanged
        {
            get { return _onValueChanged ?? (_onValueChanged = new SliderEvent()); }
            set { _onValueChanged = value; }
        }

        public float minValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            set
            {
                _wholeNumbers = value;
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
            float v = Mathf.Clamp(input, Mathf.Min(_minValue, _maxValue), Mathf.Max(_minValue, _maxValue));
            if (_wholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (v == _value)
            {
                return;
            }
            _value = v;
            onValueChanged.Invoke(v);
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
            set { _onValueChanged = value; }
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
            if (IsActive() && eventData.button == PointerEventData.InputButton.Left)
            {
                isOn = !isOn;
            }
        }
    }

    /// <summary>A text entry; the host types into it by setting text and raising onEndEdit.</summary>
    public class InputField : UIBehaviour
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = string.Empty;

        [NonSerialized] private OnChangeEvent _onValueChanged;

        /// <summary>Runtime listeners only; not copied by Instantiate.</summary>
        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged ?? (_onValueChanged = new OnChangeEvent()); }
            set { _onValueChanged = value; }
        }

        [NonSerialized] private SubmitEvent _onEndEdit;

        /// <summary>Runtime listeners only; not copied by Instantiate.</summary>
        public SubmitEvent onEndEdit
        {
            get { return _onEndEdit ?? (_onEndEdit = new SubmitEvent()); }
            set { _onEndEdit = value; }
        }

        public string text
        {
            get { return _text ?? string.Empty; }
            set
            {
                string v = value ?? string.Empty;
                if (v == text)
                {
                    return;
                }
                _text = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
