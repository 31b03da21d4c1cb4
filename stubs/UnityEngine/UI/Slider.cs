// Stand-in for UnityEngine.UI.Slider (Unity is not available here): a value kept between its bounds;
// a change of value raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        [SerializeField] private RectTransform m_HandleRect;

        /// <summary>The handle that shows the value (nothing moves it: there is no layout).</summary>
        public RectTransform handleRect
        {
            get => m_HandleRect;
            set => m_HandleRect = value;
        }

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                this.value = m_Value;
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                this.value = m_Value;
            }
        }

        public float value
        {
            get => m_Value;
            set
            {
                float clamped = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (clamped == m_Value)
                {
                    return;
                }
                m_Value = clamped;
                m_OnValueChanged.Invoke(clamped);
            }
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }
    }
}
